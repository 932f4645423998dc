/*
 * Replaces emoji characters in a string with sprite tags of the form <sprite name=...>, so a text
 * component that renders sprite tags draws them as images. A static table maps each emoji sequence
 * to a sprite name. The static constructor reorders that table once, longest key first, before
 * first use. ProcessEmoji then walks the table in that order and replaces every occurrence of each
 * key. The public constants are ready-made tags for named icons in the same format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melvotra.Framework;
using UnityEngine;
using UnityEngine.UI;

public class EmojiParser
{
    /// <summary>
    /// Keys are matched as exact character sequences, including any variation selector or
    /// zero-width joiner inside them. A bare symbol written without the trailing variation selector
    /// that its key carries, such as ❤ on its own, is left as is. Values go into the tag unchanged
    /// as the sprite name, so each must name a sprite that the text's sprite asset can find. A
    /// duplicate key would throw while the type initializes.
    /// </summary>
    private static readonly Dictionary<string, string> EmojiNames = new Dictionary<string, string>
    {
        { "🚀", "rocket" },
        { "⚠️", "warning" },
        { "🌷", "tulip" },
        { "☃️", "snowman" },
        { "🍂", "fallen_leaf" },
        { "🌴", "palm_tree" },
        { "☀️", "sun" },
        { "🌕", "full_moon" },
        { "🎁", "wrapped_gift" },
        { "🛒", "shopping_cart" },
        { "🎄", "christmas_tree" },
        { "📚", "books" },
        { "🔥", "fire" },
        { "❤️", "red_heart" },
        { "🎹", "musical_keyboard" },
        { "🎼", "musical_score" },
        { "🎵", "musical_note" },
        { "🎶", "musical_notes" },
        { "❗", "exclamation_mark" },
        { "😊", "smiling-face-with-smiling-eyes" },
        { "🥰", "smiling-face-with-hearts" },
        { "😍", "smiling-face-with-heart-eyes" },
        { "😎", "smiling-face-with-sunglasses" },
        { "🥶", "cold-face" },
        { "😱", "face-screaming-in-fear" },
        { "😴", "sleeping-face" },
        { "🤑", "money-mouth-face" },
        { "🎃", "jack-o-lantern" },
        { "👻", "ghost" },
        { "🙌", "raising-hands" },
        { "🫶", "heart-hands" },
        { "✌️", "victory-hand" },
        { "🫰", "hand-with-index-finger-and-thumb-crossed" },
        { "🤘", "sign-of-the-horns" },
        { "👍", "thumbs-up" },
        { "🤟", "love-you-gesture" },
        { "🤌", "pinched-fingers" },
        { "👉", "backhand-index-pointing-right" },
        { "👈", "backhand-index-pointing-left" },
        { "👇", "backhand-index-pointing-down" },
        { "👆", "backhand-index-pointing-up" },
        { "👋", "waving-hand" },
        { "🙏", "folded-hands" },
        { "👀", "eyes" },
        { "👩‍🎤", "woman-singer" },
        { "🎅", "santa-claus" },
        { "🧙‍♂️", "man-mage" },
        { "🧝‍♂️", "man-elf" },
        { "🧜‍♀️", "mermaid" },
        { "👼", "baby-angel" },
        { "💃🏻", "woman-dancing" },
        { "🕺🏻", "man-dancing" },
        { "👙", "bikini" },
        { "👑", "crown" },
        { "💍", "ring" },
        { "👰🏼‍♀️", "woman-with-veil-medium-light-skin-tone" },
        { "🤵🏻‍♂️", "man-in-tuxedo-light-skin-tone" },
        { "🐯", "tiger-face" },
        { "🐮", "cow-face" },
        { "🐭", "mouse-face" },
        { "🐷", "pig-face" },
        { "🐶", "dog-face" },
        { "🐔", "chicken" },
        { "🐒", "monkey" },
        { "🐑", "ewe" },
        { "🐍", "snake" },
        { "🐴", "horse-face" },
        { "🐰", "rabbit-face" },
        { "🐲", "dragon-face" },
        { "🐟", "fish" },
        { "🦢", "swan" },
        { "🦋", "butterfly" },
        { "🌵", "cactus" },
        { "☘️", "shamrock" },
        { "🍀", "four-leaf-clover" },
        { "🍁", "maple-leaf" },
        { "🍃", "leaf-fluttering-in-wind" },
        { "🌿", "herb" },
        { "🌸", "cherry-blossom" },
        { "🌼", "blossom" },
        { "💐", "bouquet" },
        { "🌹", "rose" },
        { "🐚", "spiral-shell" },
        { "🌙", "crescent-moon" },
        { "🌈", "rainbow" },
        { "✨", "sparkles" },
        { "⚡️", "high-voltage" },
        { "🌧", "cloud-with-rain" },
        { "🌊", "water-wave" },
        { "☔️", "umbrella-with-rain-drops" },
        { "❄️", "snowflake" },
        { "⛄️", "snowman-without-snow" },
        { "🥚", "egg" },
        { "🍿", "popcorn" },
        { "🏈", "american-football" },
        { "⚽️", "soccer-ball" },
        { "🧘‍♀️", "woman-in-lotus-position" },
        { "🩰", "ballet-shoes" },
        { "🎬", "clapper-board" },
        { "🎤", "microphone" },
        { "🥁", "drum" },
        { "🎺", "trumpet" },
        { "🎷", "saxophone" },
        { "🎻", "violin" },
        { "🎸", "guitar" },
        { "🪗", "accordion" },
        { "🚨", "police-car-light" },
        { "⛵️", "sailboat" },
        { "⚓️", "anchor" },
        { "🏖", "beach-with-umbrella" },
        { "🏝", "desert-island" },
        { "⛩️", "shinto-shrine" },
        { "📺", "television" },
        { "📻", "radio" },
        { "🎙", "studio-microphone" },
        { "🕊", "dove" },
        { "⛪️", "church" },
        { "🕌", "mosque" },
        { "🕍", "synagogue" },
        { "🕯", "candle" },
        { "🧸", "teddy-bear" },
        { "🎉", "party-popper" },
        { "🎊", "confetti-ball" },
        { "🧧", "red-envelope" },
        { "🗓", "spiral-calendar" },
        { "💖", "sparkling-heart" },
        { "💘", "heart-with-arrow" },
        { "💕", "two-hearts" },
        { "💚", "green-heart" },
        { "✡️", "star-of-david" },
        { "☮️", "peace-symbol" },
        { "🚫", "prohibited" },
        { "✅", "check-mark-button" },
        { "▶️", "play-button" },
        { "📣", "megaphone" },
        { "🔔", "bell" },
        { "🏴‍☠️", "pirate-flag" },
        { "🏳️‍🌈", "rainbow-flag" },
        { "🏳️‍⚧️", "transgender-flag" },
        { "🇦🇺", "flag-australia" },
        { "🇦🇹", "flag-austria" },
        { "🇨🇦", "flag-canada" },
        { "🇧🇪", "flag-belgium" },
        { "🇰🇷", "flag-south-korea" },
        { "🇧🇷", "flag-brazil" },
        { "🇫🇷", "flag-france" },
        { "🇺🇸", "flag-united-states" },
        { "🇪🇸", "flag-spain" },
        { "🇨🇮", "flag-cote-divoire" },
        { "🇮🇹", "flag-italy" },
        { "🇮🇱", "flag-israel" },
        { "🇯🇵", "flag-japan" },
        { "🎌", "crossed-flags" },
        { "🇲🇽", "flag-mexico" },
        { "🇵🇹", "flag-portugal" },
        { "🇸🇪", "flag-sweden" },
        { "🇪🇺", "flag-european-union" },
        { "🇺🇦", "flag-ukraine" },
        { "🇵🇸", "flag-palestinian-territories" },
        { "🏴", "black-flag" },
        { "🎆", "fireworks" },
        { "🇮🇳", "flag-india" },
        { "🇬🇧", "flag-united-kingdom" },
        { "🇮🇸", "flag-iceland" },
        { "🇫🇮", "flag-finland" },
        { "🇨🇺", "flag-cuba" },
        { "🎧", "headphone" },
        { "⭐️", "star" },
        { "🎥", "movie-camera" },
        { "📽", "film-projector" },
        { "🪩", "mirror-ball" },
        { "🍾", "bottle-with-popping-cork" }
    };

    static EmojiParser()
    {
        EmojiNames = EmojiNames
            .OrderByDescending(e => e.Key.Length)
            .ToDictionary(x => x.Key, x => x.Value);
    }

    /// <summary>
    /// Composite format for one tag; {0} receives the sprite name taken from the table.
    /// </summary>
    private const string SpriteTagFormat = "<sprite name={0}>";
    /// <summary>
    /// Prebuilt tags for named icons, in the same format as SpriteTagFormat; no table value equals
    /// these names, so ProcessEmoji never produces them and callers insert them directly.
    /// </summary>
    public const string SharpPinkIconTag = "<sprite name=SharpPink>";
    public const string SharpPinkBoldIconTag = "<sprite name=SharpPinkBold>";
    public const string SharpGreyIconTag = "<sprite name=SharpGrey>";
    public const string SharpBlackIconTag = "<sprite name=SharpBlack>";
    public const string FlatPinkIconTag = "<sprite name=FlatPink>";
    public const string FlatPinkBoldIconTag = "<sprite name=FlatPinkBold>";
    public const string FlatGreyIconTag = "<sprite name=FlatGrey>";
    public const string FlatBlackIconTag = "<sprite name=FlatBlack>";

    /// <summary>
    /// Returns the text with every table key replaced by its tag. Null, empty or whitespace-only
    /// input comes back unchanged, so null stays null. Each key scans the whole string, so cost
    /// grows with table size times text length.
    /// </summary>
    public static string ProcessEmoji(string text)
    {
        if (!string.IsNullOrWhiteSpace(text))
        {
            
            foreach (var emoji in EmojiNames)
            {
                // The inserted tag is plain ASCII, so no later emoji key can match inside it.
                // Example: "Go 🚀!" becomes "Go <sprite name=rocket>!".
                text = text.Replace(emoji.Key, string.Format(SpriteTagFormat, emoji.Value));
            }
        }

        return text;
    }
}
