/*
 * Base type for level-editor conditionals, plus the parser for the ID strings that refer to them.
 * Decode uses reflection to create the subclass named by the dictionary's type entry. It then
 * fills the shared fields and sets each property listed in that subclass's ConditionalInfo. Encode
 * walks the same property list to write a comma-separated fragment. ConditionalID turns a
 * reference string into either a numeric local id or a string global id, and Matches compares such
 * a reference with a conditional.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RDLevelEditor;
using UnityEngine;

namespace RDLevelEditor
{
    public abstract class Conditional : RDClass
    {
        public const string typeKey = "type";
        public const string idKey = "id";
        public const string descriptionKey = "name";
        public const string tagKey = "tag";

        private ConditionalType? _type;
        /// <summary>
        /// Computed on first use from the runtime class name with the namespace-and-prefix text cut
        /// off, so Conditional_LastHit yields ConditionalType.LastHit. A subclass whose remaining
        /// name is not an enum member makes Enum.Parse throw.
        /// </summary>
        public ConditionalType type => _type ??= Enum.Parse<ConditionalType>(GetType().ToString()["RDLevelEditor.Conditional_".Length..]);
        public ConditionalInfo info => GC.conditionalsInfo[type.ToString()];
        public string description, tag;
        public int id = 0;
        public string gid = null;

        public static Conditional Decode(Dictionary<string, object> dict)
        {
            // The type entry must name a class in this namespace with the Conditional_ prefix. A
            // dictionary without a type key throws from the indexer.
            var targetType = Type.GetType($"RDLevelEditor.Conditional_{dict[typeKey]}");
            if (targetType == null)
                throw new Exception($"Could not find conditional with name '{dict[typeKey]}");

            // Each subclass must have a constructor that takes an int. The 0 passed here is
            // replaced by the decoded id on the next lines.
            var newConditional = (Conditional)Activator.CreateInstance(targetType, 0);
            newConditional.description = (string)dict[descriptionKey];
            newConditional.id = (int)dict[idKey];
            newConditional.gid = null;
            // An absent or empty tag falls back to the id as text, so id 7 gets the tag "7".
            newConditional.tag = dict.ContainsKey(tagKey) && !RDUtils.IsNullOrEmpty(dict[tagKey].ToString())
                         ? (string)dict[tagKey]
                         : newConditional.id.ToString();
            foreach (var (key, info) in newConditional.info.propertiesInfo)
            {
                // Properties absent from the dictionary keep whatever value the constructor gave
                // them.
                if (!dict.ContainsKey(key)) continue;
                var data = info.Decode(dict[key]);
                info.propertyInfo.SetValue(newConditional, data);
            }

            return newConditional;
        }

        public string Encode()
        {
            var sb = new StringBuilder();
            RDUtils.AppendMany(sb,
                RDEditorUtils.EncodeString(typeKey, type.ToString(), false),
                RDEditorUtils.EncodeString(tagKey, tag, false),
                RDEditorUtils.EncodeString(descriptionKey, description, false),
                RDEditorUtils.EncodeInt(idKey, id, false)
            );
            foreach (var (key, info) in info.propertiesInfo)
            {
                var data = info.propertyInfo.GetValue(this);
                sb.Append(info.Encode(key, data, false));
            }
            // Drops the trailing commas and spaces left by the last encoder, so the fragment ends
            // on a value.
            while (sb[^1] is ',' or ' ')
                sb.Length -= 1;

            return sb.ToString();
        }

        public bool IsGlobal() => !RDUtils.IsNullOrEmpty(gid);

        /// <summary>
        /// A global reference compares the string gid. A local one compares the numeric id after
        /// ConditionalID has removed the negation encoding.
        /// </summary>
        public bool Matches(ConditionalID c) => c.global ? c.id == gid : c.numID == id;

        public abstract bool Check(LevelEvent_Base levelEvent, bool negated);

        public virtual UnityEngine.Sprite GetSprite()
        {
            return editor.conditionalsPanel.typeIconsDict[type];
        }

        public abstract override string ToString();

        /// <summary>
        /// Local conditionals start out with their id as their description.
        /// </summary>
        protected Conditional(int id)
        {
            this.id = id;
            this.description = id.ToString();
        }
        
        /// <summary>
        /// Global conditionals keep id 0 and are identified only by gid.
        /// </summary>
        protected Conditional(string gid)
        {
            this.id = 0;
            this.description = string.Empty;
            this.gid = gid;
        }

        /// <summary>
        /// Builds the copy through the int constructor, so it is always local with a null gid. It
        /// then copies the tag, the description and each info property through MakeCopy.
        /// </summary>
        public Conditional CopyWithId(int newId) {
            var newConditional = (Conditional) Activator.CreateInstance(GetType(), newId);
            newConditional.tag = this.tag;
            newConditional.description = this.description;
            foreach (var info in info.propertiesInfo.Values) {
                var prop = info.propertyInfo;
                prop.SetValue(newConditional, info.MakeCopy(prop.GetValue(this)));
            }
            return newConditional;
        }
    }
    
    public struct ConditionalID
    {
        public string str;
        public string id;
        public int numID;
        public bool negated;
        public bool global;

        /// <summary>
        /// Worked examples: "3" gives numID 3, not negated. "-4" gives numID 3, negated, because
        /// negation is stored as -(id+1), which lets id 0 be negated as -1. "~abc" gives the global
        /// id "abc", negated.
        /// </summary>
        public ConditionalID(string str)
        {
            this.str = str;
            if (int.TryParse(str, out var intId))
            {
                global = false;
                negated = (intId < 0);
                numID = negated ? -intId - 1 : intId;
                id = numID.ToString();
                return;
            }
            global = true;
            negated = str.StartsWith("~");
            numID = 0;
            id = negated ? str[1..] : str;
        }
    }
}
