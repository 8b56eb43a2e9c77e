/*
 * Represents an ObjectStyle color either as a Simple ARGB value or as a named StyleColorKind, and
 * converts it to and from the JSON token ObjectStyle stores. Simple colors travel as integers and
 * every other kind as its name. Any other token becomes Invalid, which carries a fixed fallback
 * ARGB, while other named kinds carry 0.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace calnera.objectstore.styles
{
    /// <summary> Describes the kind of color of an ObjectStyle. Independent of the actual color value, this object
    /// describes whether the style derives its color from the object itself, or whether it is a user-selected color. </summary>
    public struct StyleColor
    {
        public StyleColor(int argb)
        {
            m_kind = StyleColorKind.Simple;
            m_color = argb;
        }

        public StyleColor(StyleColorKind kind)
        {
            m_kind = kind;
            m_color = kind == StyleColorKind.Invalid ? unchecked((int)0xFFAAAAAA) : 0;
        }

        public int ARGB => m_color;

        /// <summary>
        /// For example ARGB -1 prints as "#FFFFFFFF", since X8 writes the int's 32 bits as eight
        /// uppercase hex digits.
        /// </summary>
        public string StringValue => Kind == StyleColorKind.Simple ? $"#{ARGB:X8}" : Kind.ToString();

        public bool IsInvalid => m_kind == StyleColorKind.Invalid;
        public StyleColorKind Kind => m_kind;

        private int m_color;
        private StyleColorKind m_kind;

        const int StyleColorKind_MinValue = 0;
        const int StyleColorKind_MaxValue = 8;

        public static explicit operator JToken(StyleColor styleColor)
        {
            if (styleColor.Kind == StyleColorKind.Simple)
            {
                return (JToken)styleColor.ARGB;
            }
            return (JToken)styleColor.Kind.ToString();
        }

        public static explicit operator StyleColor(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Integer:
                    return new StyleColor((int)token);
                case JTokenType.String:
                    // Enum.TryParse also accepts numeric strings, so "3" gives kind 3; an
                    // unmatched name falls through to Invalid.
                    if (Enum.TryParse<StyleColorKind>((string)token, out var kind))
                    {
                        return new StyleColor(kind);
                    }
                    break;
            }
            return StyleColor.Invalid;
        }

        public static StyleColor Invalid => new StyleColor(StyleColorKind.Invalid);
    }
}
