/*
 * Converts species names in text into MonsterSpecies values and lists the enum's names by index.
 * Parse lower-cases and trims its input, then matches it against fixed lowercase spellings, so "
 * WingSerpent " gives WingSerpent. Any other text logs a warning and returns Unknown.
 */
using System;

public class SpeciesParser
{
    public static MonsterSpecies Parse(string p_text)
    {
        // ToLower uses the current culture, and a null p_text throws here before any matching
        // starts.
        string lowerCase = p_text.ToLower();
        lowerCase = lowerCase.Trim();

        if (lowerCase == "raptor") return MonsterSpecies.Raptor;
        else if (lowerCase == "wingserpent") return MonsterSpecies.WingSerpent;
        else if (lowerCase == "bull") return MonsterSpecies.Bull;
        else if (lowerCase == "wolf") return MonsterSpecies.Wolf;
        else if (lowerCase == "hydra") return MonsterSpecies.Hydra;
        else if (lowerCase == "landdragon") return MonsterSpecies.LandDragon;
        else if (lowerCase == "stonedragon") return MonsterSpecies.StoneDragon;
        else if (lowerCase == "wingchicken") return MonsterSpecies.WingChicken;
        else if (lowerCase == "tricep") return MonsterSpecies.Tricep;
        else if (lowerCase == "shark") return MonsterSpecies.Shark;
        else if (lowerCase == "rhino") return MonsterSpecies.Rhino;
        else if (lowerCase == "lizard") return MonsterSpecies.Lizard;
        else if (lowerCase == "mantaray") return MonsterSpecies.MantaRay;
        else if (lowerCase == "dodobo") return MonsterSpecies.Dodobo;
        else if (lowerCase == "bobodo") return MonsterSpecies.Bobodo;
        else if (lowerCase == "gorilla") return MonsterSpecies.Gorilla;
        else if (lowerCase == "dinobird") return MonsterSpecies.DinoBird;
        else if (lowerCase == "kingape") return MonsterSpecies.KingApe;
        else if (lowerCase == "bird") return MonsterSpecies.Bird;
        else if (lowerCase == "alligator") return MonsterSpecies.Alligator;
        else if (lowerCase == "worm") return MonsterSpecies.Worm;
        else if (lowerCase == "epicdragon") return MonsterSpecies.EpicDragon;
        else
        {
            Dbg.LogWarn("Unknown species: " + p_text, Dbg.NBLogType.COMMON_WARNING);
            return MonsterSpecies.Unknown;
        }
    }

    /// <summary>
    /// Assumes the enum values run from 0 to Max - 1 without gaps, and Max itself is left out of
    /// the array. A number in that range with no member would print as its digits, because an
    /// enum's ToString falls back to the numeric value.
    /// </summary>
    public static string[] GetSpecieNames()
    {
        string[] species = new string[(int)MonsterSpecies.Max];
        for (int i = 0; i < (int)MonsterSpecies.Max; ++i)
        {
            MonsterSpecies speciesEnumM = (MonsterSpecies)i;
            string speciesString = speciesEnumM.ToString();
            species[i] = speciesString;
        }

        return species;
    }
}
