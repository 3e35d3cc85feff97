/*
 * Lists the brands the desktop configuration can be loaded for.
 */
namespace Branding.Desktop
{
    public enum BrandID
    {
        ZensaRel,
        Talbelio,
        PelbeRix,
        MelvaVio
    }
}
