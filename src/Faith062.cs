/*
 * Names faith sources, building styles, symbols and believers' tasks; None is the zero default for
 * both mode and task.
 */
using UnityEngine;

namespace DorteRel.Reborn
{
    /// <summary>
    /// Real, Procedural and Custom sit at different numbers here than in FaithProfileKind062 (Real
    /// is 1 here, 0 there), so map between them by name.
    /// </summary>
    public enum FaithMode062 { None, Real, Procedural, Mixed, Custom }
    public enum FaithProfileKind062 { Real, Procedural, Custom }
    public enum FaithArchitecture062
    {
        MeetingHall, Shrine, Spire, Dome, TempleCourtyard, Pagoda, PrayerHall,
        Gurdwara, NineSided, ToriiShrine, FireSanctuary
    }
    public enum FaithSymbol062
    {
        Lantern, Sun, Branch, Wave, Spiral, Cross, Crescent, DharmaWheel, StarOfDavid,
        Khanda, NinePointStar, Torii, YinYang, Flame, Lotus, OpenPalm
    }
    public enum FaithTask062
    {
        None, Reflect, Attend, Steward, Study, Donate, Charity, Festival, Remember, Marriage, Pilgrimage
    }
}
