/*
 * Bit flags for annotation kinds; composite members OR the four single bits together, so All is
 * 1|2|4|8, which is 15.
 */
using System;

namespace Melvotra.Model.Studio
{
    [Flags]
    public enum AnnotationTypeFlags
    {
        None = 0,
        Basic = 1 << 0,
        Marker = 1 << 1,
        TextField = 1 << 2,
        Comment = 1 << 3,
        ShowWithBaked = TextField | Comment,
        Bakeable = Basic | Marker,
        Printable = Bakeable | TextField, // Comments are not supported in prints yet
        All = Bakeable | TextField | Comment,
    }
}
