/*
 * Turns any enum value into display text by reading the Description attribute on its member
 * through reflection, and falls back to the member's name when none is found.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace calnera.browser.scalebar
{
    public static class EnumExtension
    {
        public static string GetDescription(this Enum genericEnum)
        {
            var memberInfo = genericEnum.GetType().GetMember(genericEnum.ToString());
            if (memberInfo is not null && memberInfo.Length > 0)
            {
                var attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                // Only the first Description found on the member itself is used; inherited
                // attributes are not searched.
                if (attributes is not null && attributes.ElementAtOrDefault(0) is DescriptionAttribute descriptionAttribute)
                    return descriptionAttribute.Description;
            }
            // Reached for members without a Description (ZoomBehaviour.FIXED gives "FIXED") and
            // for values with no single named member (an undefined 9 gives "9"), since GetMember
            // then finds nothing.
            return genericEnum.ToString();
        }
    }
}
