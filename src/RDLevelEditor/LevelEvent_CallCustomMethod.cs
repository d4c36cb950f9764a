/*
 * Event that, on its beat, calls a method on the level, the vfx controller or one room, or reads
 * or changes a field on it, as named by a text string. Prepare parses the string once. It strips a
 * target prefix to pick the object and the extra type to search, decides between a field operation
 * and a method call, and looks the member up by reflection. Run converts argument strings to
 * values and invokes the method, or sets, increments or decrements the field. Prepare must run
 * before Run, because every lookup and parsed value is kept in fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

namespace RDLevelEditor
{
    [LevelEventInfo(LevelEventExecutionTime.OnBar, 0, RoomsUsage.NotUsed, true, true, true, false, -10, false)]
    public class LevelEvent_CallCustomMethod : LevelEvent_Base
    {
        /// <summary>
        /// Field operation taken from the text: "=" sets, "++" increments, "--" decrements, and no
        /// operator is Get, for which Run has no branch, so nothing changes.
        /// </summary>
        enum Operation
        {
            Set,
            Increment, 
            Decrement,
            Get
        }

        /// <summary>
        /// Reflection targets and parsed state written by Prepare and read by Run; instance is the
        /// object the member is used on.
        /// </summary>
        MethodInfo method;
        FieldInfo field;
        object instance;
        bool hasArguments;
        string strArg = "";
        string[] argString;
        Operation operation;
        /// <summary>
        /// Set when an argument or a set value fails to evaluate; while true, Run skips the invoke
        /// or set.
        /// </summary>
        bool anyErrorDecoding;

        [JsonProperty]
        public int sortOffset { get; set; }

        /// <summary>
        /// Description-only entry that carries the inspector help text, enabled only in advanced
        /// mode.
        /// </summary>
        [JsonProperty("", "", null, "", false, true, nameof(EnableDescIf)), Description("editor.help.title", 80, 3, TextAnchor.UpperCenter)]
        public bool description => false;
        public static bool EnableDescIf() { return RDBase.isAdvanced; }

        /// <summary>
        /// The call text, for example "room2.Shake(1, str:abc)", "speed = 3" or "count++".
        /// </summary>
        [JsonProperty, InputField("", UnityEngine.UI.InputField.LineType.SingleLine, 999, 14, true, true)]
        public string methodName { get; set; } = "";

        [JsonProperty("executionTime")]
        public LevelEventExecutionTime levelEventExecution { get; set; } = LevelEventExecutionTime.OnBar;

        public override IEnumerator Prepare()
        {
            // Expands curly-bracket expressions first so the prefix checks see the final text.
            // methodName is overwritten here, and again whenever a prefix is removed.
            methodName = game.currentLevel.EvaluateCurlyBracketsInString(methodName);
            // Copies the serialized execution time and sort offset into the base event's
            // scheduling fields.
            executionTime = levelEventExecution;
            sortOrderOffset = sortOffset;
            Type levelType = level.GetType();
            Type extraAssembly = null;
            // Prefixes choose the target. "vfx." searches scrVfxControl on the vfx object,
            // "level." or no prefix uses the level, and the room forms search RDRoom on one room.
            if (methodName.StartsWith("vfx."))
            {
                methodName = methodName.Remove(0, 4);
                extraAssembly = typeof(scrVfxControl);
                instance = vfx;
            }
            else if (methodName.StartsWith("level."))
            {
                methodName = methodName.Remove(0, 6);
            }
            else if (methodName.StartsWith("room"))
            {
                if (methodName.StartsWith("room[0].") || methodName.StartsWith("room[1].") || 
                    methodName.StartsWith("room[2].") || methodName.StartsWith("room[3]."))
                {
                    // Zero-based form: "room[2].X" reads the digit at index 5, selects
                    // game.rooms[2] and drops the first 8 characters.
                    int roomIndex = methodName[5] - '0';
                    methodName = methodName.Remove(0, 8);
                    extraAssembly = typeof(RDRoom);
                    instance = game.rooms[roomIndex];
                }
                else if (methodName.StartsWith("room1.") || methodName.StartsWith("room2.") ||
                    methodName.StartsWith("room3.") || methodName.StartsWith("room4."))
                {
                    // One-based form: "room3.X" reads the digit at index 4, selects game.rooms[2]
                    // and drops the first 6 characters.
                    int roomNumber = methodName[4] - '0';
                    methodName = methodName.Remove(0, 6);
                    extraAssembly = typeof(RDRoom);
                    instance = game.rooms[roomNumber - 1];
                }
            }
            // Text with a parenthesis and no equals sign is a call; everything else is tried as a
            // field first.
            bool callMethod = methodName.Contains("(") && !methodName.Contains("=");
            if (!callMethod)
            {
                string fieldName = methodName;
                int opIndex = -1;
                // "=" takes precedence over "++", which takes precedence over "--". For "speed =
                // 3" the field is "speed" and strArg is "3".
                opIndex = methodName.IndexOf("=");
                if (opIndex != -1)
                {
                    operation = Operation.Set;
                }
                else
                {
                    opIndex = methodName.IndexOf("++");
                    if (opIndex != -1)
                    {
                        operation = Operation.Increment;
                    }
                    else
                    {
                        // Decrement is assigned before the -1 check below, which replaces it with
                        // Get when no operator was found.
                        opIndex = methodName.IndexOf("--");
                        operation = Operation.Decrement;
                    }
                }

                if (opIndex == -1)
                {
                    operation = Operation.Get;
                }

                fieldName = opIndex != -1 ? methodName.Substring(0, opIndex).Trim() : methodName.Trim();
                if (operation == Operation.Set)
                {
                    strArg = methodName.Substring(opIndex + 1, (methodName.Length - opIndex - 1)).Trim();
                }

                if (extraAssembly != null)
                {
                    // Looks in the target-specific type first, then in the level's type.
                    field = extraAssembly.GetField(fieldName);
                }

                if (field == null)
                {
                    field = levelType.GetField(fieldName);
                }

                // The level becomes the target only when no prefix picked one.
                if (field != null && instance == null)
                {
                    instance = level;
                }
                // A name that is not a field falls back to a method lookup, so "Reset" without
                // parentheses can still run as a call with no arguments.
                if (field == null)
                {
                    callMethod = true;
                }
            }
            if (callMethod)
            {
                string methodNameSection = methodName;
                string argsSection = null;
                bool hasArguments = false;
                var openParenthesisIndex = methodName.IndexOf("(");
                // For "Go(1, 2)" the name is "Go" and argsSection is "(1, 2)", parenthesis
                // included; GetParameters splits that into argString. A "(" at position 0 leaves
                // the whole text as the name.
                if (openParenthesisIndex > 0)
                {
                    methodNameSection = methodName.Substring(0, openParenthesisIndex).Trim();
                    argsSection = methodName.Substring(openParenthesisIndex, methodName.Length - openParenthesisIndex);
                    hasArguments = true;
                }
                if (extraAssembly != null)
                {
                    method = extraAssembly.GetMethod(methodNameSection);
                }
                if (method == null)
                {
                    if (levelType != null)
                    {
                        method = levelType.GetMethod(methodNameSection);
                    }
                }
                if (method != null && instance == null)
                {
                    instance = level;
                }
                if (hasArguments)
                {
                    //decode the parameters so we can put them into the method invoke array
                    argString = RDEditorUtils.GetParameters(argsSection);
                    // The field flag that Run reads is set only when GetParameters returns a list;
                    // the local flag of the same name only decides whether to decode.
                    if (argString != null)
                    {
                        this.hasArguments = true;
                    }
                }
                if (method == null)
                {
                    // A missing method is only logged; with neither method nor field set, Run
                    // changes nothing.
                    Debug.LogWarning("CallCustomMethod: Method " + methodName + " doesn't exist");
                }
            }
            prepared = true;
            yield return null;
            yield break;
        }

        public override void Run()
        {
            RunOnBeat(() =>
            {
                // Cleared on every run, so one failed run does not block later ones.
                anyErrorDecoding = false;
                if (method != null)
                {
                    List<object> arguments = new List<object>();
                    if (hasArguments)
                    {
                        foreach (string str in argString)
                        {
                            // Each argument is typed by its text, and the first match wins.
                            // "str:hi" becomes "hi" and "\"a b\"" becomes "a b". Text containing
                            // true or false becomes a bool, "1.5" becomes a float because it
                            // contains a dot, and "3" becomes an int.
                            string theString = str.Trim();
                            //string
                            if (theString.Contains("str:"))
                            {
                                arguments.Add(theString.Remove(0, 4));
                                continue;
                            }
                            if (theString.StartsWith('\"') && theString.EndsWith('\"') && theString.Length > 1)
                            {
                                arguments.Add(theString.Substring(1, theString.Length - 2));
                                continue;
                            }
                            //bool
                            if (theString.Contains("true"))
                            {
                                arguments.Add(true);
                                continue;
                            }
                            if (theString.Contains("false"))
                            {
                                arguments.Add(false);
                                continue;
                            }

                            //int or float
                            if (theString.Contains("."))
                            {
                                arguments.Add(DecodeFloatWrapper(theString));
                            }
                            else
                            {
                                arguments.Add(DecodeIntWrapper(theString));
                            }
                        }
                    }
                    // One argument that failed to evaluate cancels the whole call rather than
                    // passing its 0 placeholder.
                    if (anyErrorDecoding)
                    {
                        return;
                    }
                    // Without arguments null is passed, which suits parameterless methods.
                    method.Invoke(instance, hasArguments ? arguments.ToArray() : null);
                }
                else if (field != null)
                {
                    if (operation == Operation.Set)
                    {
                        object arg = null;
                        // A "str:" value is decoded by RDEditorUtils.DecodeString and loses its
                        // first four characters. Any other value is evaluated with level variables
                        // and converted to the field type: bool, int, or float for every other
                        // type.
                        if (strArg.Contains("str:"))
                        {
                            arg = RDEditorUtils.DecodeString(strArg).Remove(0, 4);
                        }
                        else
                        {
                            object value;
                            try
                            {
                    	        value = game.currentLevel.EvalStringWithVariables(strArg);
                            }
                            catch (Exception e)
                            {
                                anyErrorDecoding = true;
                                Debug.Log("ERROR decoding " + strArg + " in custom method " + methodName + ": " + e.ToString());
                                return;
                            }
                            if (field.FieldType == typeof(bool))
                            {
                    	        arg = Convert.ToBoolean(value);
                            }
                            else if (field.FieldType == typeof(int))
                            {
                                arg = Convert.ToInt32(value);
                            }
                            else //we can expect to know the string must be convert to float
                            {
                                arg = Convert.ToSingle(value);
                            }
                        }
                        field.SetValue(instance, arg);
                    }
                    else if (operation == Operation.Increment)
                    {
                        // Reads the current value and writes it back plus one; any field that is
                        // not int is treated as float.
                        if (field.FieldType == typeof(int))
                        {
                            field.SetValue(instance, (int)field.GetValue(instance) + 1);
                        }
                        else //we can expect to know the string must be convert to float
                        {
                            field.SetValue(instance, (float)field.GetValue(instance) + 1f);
                        }
                    }
                    else if (operation == Operation.Decrement)
                    {
                        if (field.FieldType == typeof(int))
                        {
                            field.SetValue(instance, (int)field.GetValue(instance) - 1);
                        }
                        else //we can expect to know the string must be convert to float
                        {
                            field.SetValue(instance, (float)field.GetValue(instance) - 1f);
                        }
                    }
                }
                if (editor != null)
                {
                    //update panel for 'description'
                    editor.ipm.UpdateBlankPanel(false);
                }
            });
        }
        /// <summary>
        /// A plain integer parses directly. Otherwise the text is evaluated with level variables;
        /// "count + 1" with count at 4 gives 5. On failure it logs, sets anyErrorDecoding and
        /// returns 0, which Run then discards.
        /// </summary>
        public int DecodeIntWrapper(string str)
        {
            if (int.TryParse(str, out int result))
            {
                return result;
            }
            try
            {
                return Convert.ToInt32(game.currentLevel.EvalStringWithVariables(str));
            }
            catch (Exception e)
            {
                anyErrorDecoding = true;
                Debug.Log($"ERROR decoding {str} in custom method {methodName}: {e}");
                return 0;
            }
        }

        /// <summary>
        /// Same pattern for floats, with the evaluated result passed through
        /// RDEditorUtils.DecodeFloat.
        /// </summary>
        public float DecodeFloatWrapper(string str)
        {
            if (float.TryParse(str, out float result))
            {
                return result;
            }
            try
            {
                return RDEditorUtils.DecodeFloat(game.currentLevel.EvalStringWithVariables(str));
            }
            catch (Exception e)
            {
                anyErrorDecoding = true;
                Debug.Log($"ERROR decoding {str} in custom method {methodName}: {e}");
                return 0;
            }
        }


        public override string GetTooltipText()
        {
            return methodName;
        }
    }
}
