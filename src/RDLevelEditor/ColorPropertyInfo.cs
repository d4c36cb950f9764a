/*
 * Handles a colour property for level serialization: an optional ColorInfoAttribute decides
 * whether alpha is encoded, stored strings parse into ColorOrPalette, and values encode back as
 * key/string pairs.
 */
using System.Reflection;

namespace RDLevelEditor
{
    public record ColorPropertyInfo : BasePropertyInfo
    {
        /// <summary>
        /// Defaults to true, so a property without the attribute keeps alpha when encoded.
        /// </summary>
        public readonly bool hasAlpha = true;
        
        public ColorPropertyInfo(PropertyInfo property) : base(property)
        {
            ColorInfoAttribute metaData = propertyInfo.GetCustomAttribute<ColorInfoAttribute>();
            if (metaData is not null)
            {
                hasAlpha = metaData.hasAlpha;
            }
        }

        public override object Decode(object value)
        {
            return ColorOrPalette.FromString((string)value);
        }

        public override string Encode(string key, object value, bool isLastKey)
        {
            ColorOrPalette cp = (ColorOrPalette)value;
            return RDEditorUtils.EncodeString(key, cp.Encode(hasAlpha), isLastKey);
        }
    }
}
