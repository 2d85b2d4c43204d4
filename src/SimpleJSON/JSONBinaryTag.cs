/*
 * Binary tags for SimpleJSON node kinds, numbered 1 to 7 with no zero value.
 */
using System;
using SimpleJSON;

namespace SimpleJSON {
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7
    }
}
