/*
 * Numeric codes used for Source game queries: SteamApp ids, master server region bytes, and server
 * OS and mode values. The OS and mode numbers are the ASCII codes of the letters shown in their
 * summaries, for example 'l' = 108 and 'w' = 119.
 */
using System;

namespace BrileRex.Net.GameQuery
{
    public enum SteamApp
    {
        HalfLife2 = 220,
        CounterStrikeSource = 240,
        HalfLifeSource = 280,
        DayOfDefeatSource = 300,
        HalfLife2DeathMatch = 320,
        HalfLifeDeathMatchSource = 360,
        TeamFortress2 = 440,
        SinEpisodesEmergence = 1300,
        DarkMessiahMightAndMagic = 2100,
        DarkMessiahMightAndMagicMultiPlayer = 2114,
        TheShip = 2400,
        VampireTheMasqueradeBloodlines = 2600,
        GarrysMod = 4400,
    }

    /// <summary>
    /// Region codes are single bytes; RestOfTheWorld is 0xFF rather than continuing on from Africa
    /// at 0x07.
    /// </summary>
    public enum Region
    {
        USEastCoast = 0x00,
        USWestCoast = 0x01,
        SouthAmerica = 0x02,
        Europe = 0x03,
        Asia = 0x04,
        Australia = 0x05,
        MiddleEast = 0x06,
        Africa = 0x07,
        RestOfTheWorld = 0xFF
    }

    public enum OperatingSystem
    {
        /// <summary>
        /// Linux (l)
        /// </summary>
        Linux = 108,
        /// <summary>
        /// Windows (w)
        /// </summary>
        Windows = 119
    }

    public enum OperationMode
    {
        /// <summary>
        /// Dedicated (d)
        /// </summary>
        Dedicated = 100,
        /// <summary>
        /// Listen (l)
        /// </summary>
        Listen = 108,
        /// <summary>
        /// SourceTV (p)
        /// </summary>
        SourceTV = 112
    }
}
