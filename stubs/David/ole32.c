/* Stand-in for ole32's COM activation (CoCreateInstance) under Mono: the David server stand-in
   registers its class factory with SetFactory; until then every class is "not registered". */
typedef struct Unknown Unknown;
struct UnknownVtbl {
    int (*QueryInterface)(Unknown *self, const void *iid, void **ppv);
    unsigned int (*AddRef)(Unknown *self);
    unsigned int (*Release)(Unknown *self);
};
struct Unknown { const struct UnknownVtbl *vtbl; };
typedef Unknown *(*Factory)(const void *clsid);

static Factory factory;

void SetFactory(Factory fn) { factory = fn; }

int CoCreateInstance(const void *clsid, void *outer, unsigned int ctx, const void *iid, void **ppv)
{
    Unknown *unknown = factory ? factory(clsid) : 0;
    int hr;
    *ppv = 0;
    if (!unknown)
        return (int)0x80040154; /* REGDB_E_CLASSNOTREG */
    hr = unknown->vtbl->QueryInterface(unknown, iid, ppv);
    unknown->vtbl->Release(unknown);
    return hr;
}
