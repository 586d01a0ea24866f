/*
 * Declares a combo contract with display text and a settable, parameterless close callback.
 */
namespace ExtensiveCombo
{
    public delegate void CloseComboHandler();

    public interface IEXTCombo
    {
        void SetUserInterface();

        CloseComboHandler CloseComboDelegate { get; set; }

        string DisplayText { get; }
    }
}
