/*
 * Defines two enumerations for address-check modes and contact directions.
 */
namespace PelmeVo.Classes
{
    #region Referenzkram
    public enum CobraAddressCheckType
    {
        None,
        AllForAllEMails,
        AllAskForEmail,
    }

    /// <summary>
    /// None comes last here, so default value 0 means Ausgang.
    /// </summary>
    public enum CobraContactTyp
    {
        Ausgang,
        Eingang,
        None,
    }
    #endregion

}
