/*
 * Maps an effect code to a display name. Describe looks the code up in a fixed table and, for
 * codes not in it, builds a title-cased form by turning hyphens and underscores into spaces. A
 * null or empty code yields the generic phrase "an effect".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PriroTia
{
    // Turns an effect code into a display name. Known codes get proper titles, anything
    // else falls back to a readable form of its code.
    public static class EffectNames
    {
        /// <summary>
        /// The lookup uses the default comparer, so it is exact and case-sensitive: "Tip_Jar"
        /// misses the table and is prettified instead.
        /// </summary>
        private static readonly Dictionary<string, string> NAMES = new Dictionary<string, string>
        {
            { "tip_jar", "Tip Jar" },
            { "overpaid", "Overpaid" },
            { "tax_man", "Tax Man" },
            { "frozen_clock", "Stop the Clock" },
            { "slow_motion", "Slow Motion" },
            { "fast_forward", "Fast Forward" },
            { "lights_out", "Lights Out" },
            { "bath_malfunction", "Cleaner Malfunction" },
            { "dull_tools", "Worn Tools" },
            { "sharpen_tools", "Fresh Tools" },
            { "full_clean", "Spotless" },
            { "make_dirty", "Filthy" },
            { "fix_parts", "Good As New" },
            { "break_parts", "Something Snapped" },
            { "rotation_lock", "Seized Up" },
            { "one_star_review", "One Star" },
            { "five_star_review", "Five Stars" },
            { "radio_silence", "Radio Silence" },
            { "jammed_shutters", "Jammed Shutters" },
            { "event-hype-train", "Hype Train" },
            { "overdue_order", "Time's Up" },
        };

        public static string Describe(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return "an effect";
            }

            if (NAMES.TryGetValue(code, out string name))
            {
                return name;
            }

            return Prettify(code);
        }

        /// <summary>
        /// Each separator becomes one space and only the next character is upper-cased, the rest
        /// kept as written: "hype-train" gives "Hype Train", "a__b" gives "A  B" with two spaces,
        /// and "fooBAR" gives "FooBAR".
        /// </summary>
        private static string Prettify(string code)
        {
            // The output always has exactly as many characters as the input, so the code length is
            // the final capacity.
            StringBuilder sb = new StringBuilder(code.Length);
            bool capitalize = true;

            foreach (char ch in code)
            {
                if (ch == '-' || ch == '_')
                {
                    sb.Append(' ');
                    capitalize = true;
                    continue;
                }

                sb.Append(capitalize ? char.ToUpperInvariant(ch) : ch);
                capitalize = false;
            }

            return sb.ToString();
        }
    }
}
