/*
 * Custom conditional, a text expression evaluated at play time, and the panel that edits the raw
 * text. When the current level is a CustomLevel, Check first expands its curly-bracket
 * placeholders. It then tries a fixed chain of recognised forms in order: bracketed function
 * forms, space-insensitive keywords, then exact keywords. Anything else is parsed as a comparison
 * or boolean expression over the level's variables. The result is combined with the negated flag
 * at the end, except on a number-parse failure, which returns false directly. ToString only
 * describes the language and platform expressions.
 */
using System;
using RDLevelEditor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RDLevelEditor
{
    public class ConditionalInspector_Custom : ConditionalInspector
    {
        public InputField customExpression;

        void OnEnable()
        {
            // Listeners are removed before the text is cleared, so enabling the panel does not
            // push an empty expression to the conditionals panel.
            customExpression.onValueChanged.RemoveAllListeners();
            customExpression.text = "";
            customExpression.onValueChanged.AddListener(s => editor.conditionalsPanel.UpdateConditional());
        }

        public override void UpdateData(Conditional rawConditional)
        {
            var conditional = (Conditional_Custom) rawConditional;
            customExpression.text = conditional.customExpression;
        }

        public override Conditional Save(int id)
        {
            return new Conditional_Custom(id) {
                customExpression = customExpression.text
            };
        }
    }

    [ConditionalInfo(false)]
    public class Conditional_Custom : Conditional
    {
        [JsonProperty("expression", "")]
        public string customExpression { get; set; }

        public Conditional_Custom(int id) : base(id) { }
        
        public override bool Check(LevelEvent_Base levelEvent, bool negated) {
            bool returnValue = false;

            // Trim only removes outer whitespace. The comparisons below that call TrimAllSpaces
            // are tested against that result, while 2pMode, 1pMode, narration, booth and
            // paigeLeaves must match the trimmed text exactly.
            string expression = customExpression.Trim();

            // evaluate custom levels strings as level events first
            if (game.currentLevel is CustomLevel) { 
                var customLevel = game.currentLevel as CustomLevel;
                expression = customLevel.EvaluateCurlyBracketsInString(expression);
            }
            if (expression.StartsWith("atLeastNPerfects")) {
                // Expects the form atLeastNPerfects(N,M). start skips the name and the opening
                // bracket, and length drops the closing one. Example: "atLeastNPerfects(10,8)" has
                // length 22, start 17 and length 4, giving "10,8". It is true when at least 8 of
                // the last 10 hits were Perfect.
                int start = "atLeastNPerfects".Length + 1;
                int length = expression.Length - start - 1;
                var hitList = game.allHitOffsets;
                string[] ss = expression.Substring (start, length).Split (',');
                int num3 = System.Convert.ToInt32 (ss [0]);
                int num4 = System.Convert.ToInt32 (ss [1]);
                // When fewer than N hits exist, only the recorded ones are counted. For example, N
                // 10 with 6 hits checks those 6, and M 8 then cannot be met.
                num3 = System.Math.Min (hitList.Count, num3);
                int num5 = 0;
                for (int j = hitList.Count - num3; j < hitList.Count; j++) {
                    if (hitList [j].offsetType == OffsetType.Perfect) {
                        num5++;
                    }
                }
                returnValue = num5 >= num4;
            } else if (expression.StartsWith("atLeastRank")) {
                // Same bracketed form. atLeastRank(B) passes when the ComparativeInt of the
                // current rank from mistakes is at least that of B.
                int start = "atLeastRank".Length + 1;
                int length = expression.Length - start - 1;
                string rankString = expression.Substring (start, length);
                // S+ is matched by equality rather than by the ComparativeInt comparison.
                if (rankString == "S+") {
                    returnValue = game.currentLevel.GetRankFromMistakes () == Rank.SPlus;
                } else { 
                    Rank rank = Rank.FromString (rankString);
                    returnValue = (game.currentLevel.GetRankFromMistakes ().ComparativeInt () >= rank.ComparativeInt ());
                }
            } else if (expression.StartsWith("passedLevel")) {
                int start = "atLeastRank".Length + 1;
                int length = expression.Length - start - 1;
                Level level;
                // A level name that does not parse leaves the result false.
                if (Enum.TryParse<Level> (expression.Substring (start, length), out level)) {
                    returnValue = RDUtils.Passed (level);
                }
            } else if (expression.TrimAllSpaces() == "buttonPressCount>2")
            {
                // Uses the current level's button press count, strictly more than two.
                returnValue = game.currentLevel.buttonPressCount > 2;
            }
            else if(expression.TrimAllSpaces() == "neverRun")
            {
                // True only while this level event has never run.
                returnValue = levelEvent.timesRun == 0;
            }
            else if(expression.TrimAllSpaces() == "voiceLanguage==English")
            {
                returnValue = RDString.voiceLanguage == SystemLanguage.English;
            }
            else if(expression.TrimAllSpaces() == "voiceLanguage==Chinese")
            {
                returnValue = RDString.voiceLanguage == SystemLanguage.Chinese;
            }
            else if(expression.TrimAllSpaces() == "platform==Windows")
            {
                returnValue = scnBase.isWindows;
            }
            else if(expression.TrimAllSpaces() == "platform==Mac")
            {
                returnValue = scnBase.isMac;
            } else if(expression.TrimAllSpaces() == "windowDanceCanVerticalWrap==true")
            {
                // These two keywords resolve to fixed values regardless of game state.
                returnValue = true;
            }
            else if(expression.TrimAllSpaces() == "windowDanceCanVerticalWrap==false")
            {
                returnValue = false;
            }
            else if(expression.TrimAllSpaces() == "true")
            {
                returnValue = true;
            } else if (expression.TrimAllSpaces() == "false")
            {
                returnValue = false;
            } else if (expression == "2pMode") {
                // This keyword and the ones after it are compared without removing inner spaces.
                returnValue = GC.twoPlayerMode;
            } else if (expression == "1pMode") {
                returnValue = !GC.twoPlayerMode;
            } else if (expression == "narration") {
                returnValue = Narration.IsEnabled;
            } else if (expression == "booth") {
                returnValue = RDC.booth;
            } else if (expression == "paigeLeaves") {
                // True when the stored ending flag read from Persistence is not set.
                returnValue = !Persistence.GetPaigeEnding ();
            } else {
                // dynamic string/bool evaluation

                int subStart = 0;
                bool varPrefix = false;

                // A var prefix means the form var(name op value). subStart then skips "var(", and
                // the closing bracket is dropped from the last part.
                if (expression.StartsWith ("var")) {
                    varPrefix = true;
                }
                if (varPrefix) {
                    subStart = "var".Length + 1;
                }

                Operation op = Operation.Equals;
                int operatorIndex = -1;

                // Operators are searched in this order: "==" first, then ">", then "<". "!=" is
                // used only when none of the others appears anywhere in the text.
                operatorIndex = expression.IndexOf ("==");
                if (operatorIndex != -1) {
                    op = Operation.Equals;
                } else {
                    operatorIndex = expression.IndexOf (">");
                    if (operatorIndex != -1) {
                        op = Operation.More;
                    } else {
                        operatorIndex = expression.IndexOf ("<");
                        if (operatorIndex != -1) {
                            op = Operation.Less;
                        } else {
                            operatorIndex = expression.IndexOf ("!=");
                            if (operatorIndex != -1) {
                                op = Operation.Not;
                            }
                        }
                    }
                }

                // For an operator at index k, the name runs from subStart to k-1. Example: in
                // "score>5", '>' is at 5, giving the name "score".
                int varNameEndIndex = operatorIndex - 1;
                int varNameLength = (varNameEndIndex - subStart) + 1;
                string varName = "";
                if (operatorIndex != -1) {
                    varName = expression.Substring (subStart, varNameLength);
                } else {
                    // Without an operator, the whole text, minus the var wrapper, is treated as a
                    // boolean expression.
                    varName = expression.Substring (subStart, expression.Length - subStart - (varPrefix ? 1 : 0));
                }

                object variableValue = null;
                object evaluatedValue = null;
                bool boolValue = false;

                var levelBase = game.currentLevel as LevelBase;

                bool negateValue = false;

                bool isOnlyConstant = true;
                if (operatorIndex == -1) {
                    isOnlyConstant = false;
                    // The evaluated result is unboxed straight to bool, so it must be a bool.
                    returnValue = (bool)levelBase.EvalStringWithVariables (varName);
                }
                if (isOnlyConstant) {
                    // The value starts just past the operator: at k+1 for '>' and '<', and at k+2
                    // for "==" and "!=". Example: "var(hp==3)" has '=' at 6, giving name "hp" and
                    // value "3". In "score>5", the value is "5".
                    int varValLength = (varNameEndIndex + 2);
                    if (op == Operation.Equals || op == Operation.Not) {
                        varValLength++;
                    }
                    string varValueString = expression.Substring (varValLength, expression.Length - varValLength - (varPrefix ? 1 : 0));

                    // A literal true or false on the right side reads the variable through
                    // GetVariable and compares it as a bool with that literal.
                    if (varValueString == "true" || varValueString == "false") {
                        negateValue = true;
                    }
                    if (negateValue) {
                        variableValue = levelBase.GetVariable (varName);
                        if (varValueString == "true") {
                            boolValue = true;
                        } else {
                            boolValue = false;
                        }
                        returnValue = ((bool)variableValue == boolValue);
                    } else {
                        // Otherwise both sides go through EvalStringWithVariables before being
                        // compared below.
                        variableValue = levelBase.EvalStringWithVariables (varName);
                        evaluatedValue = levelBase.EvalStringWithVariables (varValueString);
                    }
                }

                if (isOnlyConstant && !negateValue) {
                    bool isBool = false;
                    // If either side is a bool, both must be. A mixed comparison logs an error and
                    // yields false before negation.
                    if (variableValue is bool || evaluatedValue is bool) {
                        isBool = true;
                    }

                    if (isBool) {
                        if (!(variableValue is bool && evaluatedValue is bool)) {
                            Debug.LogError ("attempted bool to non-bool comparison");
                            returnValue = false;
                        } else {
                            switch (op) {
                                case Operation.Equals:
                                    returnValue = ((bool)variableValue == (bool)evaluatedValue);
                                    break;
                                case Operation.Not:
                                    returnValue = ((bool)variableValue != (bool)evaluatedValue);
                                    break;
                                // '>' and '<' on bools log an error and give false.
                                default:
                                    Debug.LogError ("operation not compatible with bool");
                                    returnValue = false;
                                    break;
                            }
                        }
                    } else {
                        double varNum = 0;
                        double constNum = 0;
                        bool parsingError = false;

                        // Non-bool results are compared as doubles parsed from their text. A
                        // failed parse logs and returns false at once, skipping the negation at
                        // the end.
                        if (!double.TryParse (variableValue.ToString (), out varNum)) {
                            parsingError = true;
                        }
                        if (!double.TryParse (evaluatedValue.ToString (), out constNum)) {
                            parsingError = true;
                        }

                        if (parsingError) {
                            Debug.LogError ("parsing error - couldnt convert to double");
                            return false;
                        }

                        switch (op) {
                            case Operation.Equals:
                                returnValue = (varNum == constNum);
                                break;
                            case Operation.Less:
                                returnValue = (varNum < constNum);
                                break;
                            case Operation.More:
                                returnValue = (varNum > constNum);
                                break;
                            case Operation.Not:
                                returnValue = !(varNum == constNum);
                                break;
                        }
                    }
                }
            }

            // This is returnValue XOR negated.
            return returnValue && !negated || !returnValue && negated;
        }

        public override string ToString() {
            // Compares the stored text exactly, without trimming, and returns an empty string for
            // every other expression.
            switch (customExpression) {
                case "voiceLanguage==English":
                    return RDString.Get("enum.SystemLanguage.English") + " " + RDString.Get("editor.Conditionals.customLanguage");  
                case "voiceLanguage==Chinese":
                    return RDString.Get("enum.SystemLanguage.Chinese") + " " + RDString.Get("editor.Conditionals.customLanguage");
                case "platform==Windows":
                    return "Windows " + RDString.Get("editor.Conditionals.customPlatform");
                case "platform==Mac":
                    return "Mac " + RDString.Get("editor.Conditionals.customPlatform");
                default:
                    return string.Empty;
            }
        }

        private enum Operation
        {
            Equals,
            More,
            Less,
            Not
        }
    }
}
