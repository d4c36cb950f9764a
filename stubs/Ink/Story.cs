// Stand-in for the ink runtime (Ink.Runtime): a small interpreter of compiled ink JSON (text, glue, tags, knots, diverts, functions,
// tunnels, choices, global and temporary variables, read counts, external functions). Lists and threads are not supported.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Ink.Runtime
{
	public class StoryException : Exception
	{
		public StoryException(string message) : base(message) { }
	}

	public class Choice
	{
		public string text { get; internal set; }
		public int index { get; internal set; }
		internal Pointer target;
		internal List<Frame> thread;
		internal bool invisibleDefault;
	}

	public class VariablesState
	{
		readonly Story story;

		internal VariablesState(Story story) { this.story = story; }

		public bool Contains(string variableName) => story.state.globals.ContainsKey(variableName);

		public object this[string variableName]
		{
			get => story.state.globals.TryGetValue(variableName, out object v) ? v : null;
			set
			{
				if (!story.state.globals.ContainsKey(variableName))
					throw new StoryException("Cannot assign to a variable (" + variableName + ") that hasn't been declared in the story");
				story.state.globals[variableName] = Story.ToInkValue(value);
			}
		}
	}

	// Compiled content: a container holds content in order and named-only content (knots, stitches, gathers, choice bodies).
	class Container
	{
		public Container parent;
		public string name;
		public int flags; // 1: count visits, 4: count only when entered at the start
		public List<object> content = new List<object>();
		public Dictionary<string, object> named = new Dictionary<string, object>();
	}

	class Node { public Container parent; }
	class Cmd : Node { public string name; }
	class Divert : Node { public string target, kind; public bool variable, conditional; public int args; }
	class DivertTarget : Node { public string path; }
	class ChoicePoint : Node { public string path; public int flags; }
	class VarRef : Node { public string name, countPath; }
	class Assign : Node { public string name; public bool global, isNew; }
	class Tag { public string text; }
	class Marker { public string name; } // start of a string or a tag in the output stream
	class Glue { }
	class Void { }

	struct Pointer
	{
		public Container c;
		public int i;
		public Pointer(Container c, int i) { this.c = c; this.i = i; }
		public object Resolve() => c != null && i < c.content.Count ? c.content[i] : null;
	}

	class Frame
	{
		public Pointer p;
		public bool eval;
		public string type = "root"; // root, function or tunnel
		public int functionStart = -1; // where a function's output starts, until it outputs text: newlines before are dropped
		public Dictionary<string, object> temps = new Dictionary<string, object>();
		public Frame Clone() => new Frame { p = p, eval = eval, type = type, functionStart = functionStart, temps = new Dictionary<string, object>(temps) };
	}

	class State
	{
		public List<Frame> stack = new List<Frame>();
		public List<object> evalStack = new List<object>(), output = new List<object>();
		public Dictionary<string, object> globals = new Dictionary<string, object>();
		public Dictionary<Container, int> visits = new Dictionary<Container, int>();
		public List<Choice> choices = new List<Choice>();
		public Pointer? diverted;
		public Pointer prev;
		public Frame top => stack[stack.Count - 1];

		public State Clone() => new State
		{
			stack = stack.Select(f => f.Clone()).ToList(), evalStack = new List<object>(evalStack), output = new List<object>(output),
			globals = new Dictionary<string, object>(globals), visits = new Dictionary<Container, int>(visits),
			choices = new List<Choice>(choices), diverted = diverted, prev = prev
		};
	}

	public class Story
	{
		static readonly Glue glue = new Glue();
		static readonly Void voidValue = new Void();
		static readonly Marker beginString = new Marker { name = "str" }, beginTag = new Marker { name = "#" };
		static readonly Random random = new Random();

		readonly Container root;
		internal State state = new State();
		State snapshot;
		bool sawUnsafeExternal;
		readonly Dictionary<string, Func<object[], object>> externals = new Dictionary<string, Func<object[], object>>();

		public VariablesState variablesState { get; }

		public Story(string jsonString)
		{
			// Only "root" is read here. The ink runtime also checks "inkVersion" and throws when
			// the version is not supported, and it loads "listDefs".
			using (JsonDocument doc = JsonDocument.Parse(jsonString.TrimStart('\uFEFF')))
				root = (Container)Parse(doc.RootElement.GetProperty("root"), null);
			variablesState = new VariablesState(this);
			state.stack.Add(new Frame());
			if (root.named.ContainsKey("global decl"))
			{
				ChoosePath(PointerAt("global decl", null));
				ContinueInternal();
			}
			state.top.p = new Pointer(root, 0);
		}

		public bool canContinue => state.top.p.c != null;

		public List<Choice> currentChoices
		{
			get
			{
				var list = new List<Choice>();
				foreach (Choice c in state.choices)
					if (!c.invisibleDefault)
					{
						c.index = list.Count;
						list.Add(c);
					}
				return list;
			}
		}

		public bool HasFunction(string functionName) => root.named.TryGetValue(functionName, out object o) && o is Container;

		public string Continue()
		{
			if (!canContinue)
				throw new StoryException("Can't continue - should check canContinue before calling Continue");
			state.output.Clear();
			ContinueInternal();
			return CurrentText();
		}

		public void ChoosePathString(string path)
		{
			ForceEnd();
			ChoosePath(PointerAt(path, null));
		}

		public void ChooseChoiceIndex(int choiceIdx)
		{
			Choice choice = currentChoices[choiceIdx];
			state.stack = choice.thread.Select(f => f.Clone()).ToList();
			ChoosePath(choice.target);
		}

		public void BindExternalFunctionGeneral(string funcName, Func<object[], object> func) => externals[funcName] = func;
		public void BindExternalFunction(string funcName, Action act) => BindExternalFunctionGeneral(funcName, a => { act(); return null; });
		public void BindExternalFunction<T>(string funcName, Action<T> act) => BindExternalFunctionGeneral(funcName, a => { act(Arg<T>(a, 0)); return null; });
		public void BindExternalFunction<T1, T2>(string funcName, Action<T1, T2> act) => BindExternalFunctionGeneral(funcName, a => { act(Arg<T1>(a, 0), Arg<T2>(a, 1)); return null; });
		public void BindExternalFunction<T1, T2, T3>(string funcName, Action<T1, T2, T3> act) => BindExternalFunctionGeneral(funcName, a => { act(Arg<T1>(a, 0), Arg<T2>(a, 1), Arg<T3>(a, 2)); return null; });
		public void BindExternalFunction<T1, T2, T3, T4>(string funcName, Action<T1, T2, T3, T4> act) => BindExternalFunctionGeneral(funcName, a => { act(Arg<T1>(a, 0), Arg<T2>(a, 1), Arg<T3>(a, 2), Arg<T4>(a, 3)); return null; });
		public void BindExternalFunction(string funcName, Func<object> func) => BindExternalFunctionGeneral(funcName, a => func());
		public void BindExternalFunction<T>(string funcName, Func<T, object> func) => BindExternalFunctionGeneral(funcName, a => func(Arg<T>(a, 0)));

		// ink values are int, float, string and bool; arguments are converted to the types the bound delegate takes
		static T Arg<T>(object[] args, int i)
		{
			object v = args[i];
			if (v is T t)
				return t;
			if (typeof(T) == typeof(string))
				return (T)(object)Convert.ToString(v, CultureInfo.InvariantCulture);
			return (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture);
		}

		internal static object ToInkValue(object v) => v switch
		{
			int or float or string or bool => v,
			long l => (int)l,
			double d => (float)d,
			null => throw new StoryException("Cannot pass null to VariableState"),
			_ => throw new StoryException("Invalid value passed to VariableState: " + v)
		};

		// ---- loading

		object Parse(JsonElement e, Container parent)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Array:
					var c = new Container { parent = parent };
					int n = e.GetArrayLength();
					for (int i = 0; i < n - 1; i++)
					{
						object item = Parse(e[i], c);
						c.content.Add(item);
						if (item is Container { name: not null } named)
							c.named[named.name] = named;
					}
					if (e[n - 1].ValueKind == JsonValueKind.Object)
						foreach (JsonProperty p in e[n - 1].EnumerateObject())
						{
							if (p.Name == "#f")
								c.flags = p.Value.GetInt32();
							else if (p.Name == "#n")
								c.name = p.Value.GetString();
							else
							{
								object item = Parse(p.Value, c);
								if (item is Container sub)
									sub.name = p.Name;
								c.named[p.Name] = item;
							}
						}
					return c;
				case JsonValueKind.String:
					string s = e.GetString();
					return s.StartsWith("^") ? s.Substring(1) : s == "\n" ? s : s == "<>" ? glue : s == "void" ? voidValue : new Cmd { name = s, parent = parent };
				case JsonValueKind.Number:
					string raw = e.GetRawText();
					return raw.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0 ? e.GetSingle() : (object)e.GetInt32();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				case JsonValueKind.Object:
					string Str(string key) => e.TryGetProperty(key, out JsonElement v) ? v.GetString() : null;
					bool Flag(string key) => e.TryGetProperty(key, out JsonElement v) && v.GetBoolean();
					if (Str("^->") is string target)
						return new DivertTarget { path = target, parent = parent };
					foreach (string kind in new[] { "->", "f()", "->t->", "x()" })
						if (Str(kind) is string path)
							return new Divert { kind = kind, target = path, variable = Flag("var"), conditional = Flag("c"), args = e.TryGetProperty("exArgs", out JsonElement a) ? a.GetInt32() : 0, parent = parent };
					if (Str("*") is string choicePath)
						return new ChoicePoint { path = choicePath, flags = e.TryGetProperty("flg", out JsonElement f) ? f.GetInt32() : 0, parent = parent };
					if (Str("VAR?") is string varName)
						return new VarRef { name = varName, parent = parent };
					if (Str("CNT?") is string countPath)
						return new VarRef { countPath = countPath, parent = parent };
					if (Str("VAR=") is string global)
						return new Assign { name = global, global = true, isNew = !Flag("re"), parent = parent };
					if (Str("temp=") is string temp)
						return new Assign { name = temp, isNew = !Flag("re"), parent = parent };
					if (Str("#") is string tag)
						return new Tag { text = tag };
					return new Cmd { name = "unsupported " + e.GetRawText(), parent = parent };
			}
			return null;
		}

		// Paths: "knot.stitch.0" from the root, or ".^.name" relative to the container holding the object.
		object Resolve(string path, Container from, bool pointer, out Pointer result)
		{
			string[] parts = path.Split('.');
			int k = parts[0] == "" ? 2 : 0;
			object obj = k == 2 ? from : root;
			result = default;
			for (; k < parts.Length; k++)
			{
				var c = obj as Container;
				if (int.TryParse(parts[k], out int idx))
				{
					if (pointer && k == parts.Length - 1 && c != null)
					{
						result = new Pointer(c, idx);
						return c;
					}
					obj = c != null && idx < c.content.Count ? c.content[idx] : null;
				}
				else
					obj = parts[k] == "^" ? c?.parent : c != null && c.named.TryGetValue(parts[k], out object o) ? o : null;
				if (obj == null)
					throw new StoryException("Failed to find content at path '" + path + "'");
			}
			if (pointer)
				result = new Pointer(obj as Container ?? throw new StoryException("Path '" + path + "' is not a container"), 0);
			return obj;
		}

		Pointer PointerAt(string path, Container from)
		{
			Resolve(path, from, true, out Pointer p);
			return p;
		}

		// ---- running

		void ContinueInternal()
		{
			sawUnsafeExternal = false;
			bool endsInNewline = false;
			do
				endsInNewline = ContinueSingleStep();
			while (!endsInNewline && canContinue);
			if (snapshot != null)
			{
				state = snapshot;
				snapshot = null;
			}
			sawUnsafeExternal = false;
		}

		// One step; after a newline, runs on to see whether glue removes it, and rewinds when new text shows it was the end of the line.
		bool ContinueSingleStep()
		{
			Step();
			if (!canContinue)
				TryFollowDefaultInvisibleChoice();
			if (InStringEvaluation())
				return false;
			if (snapshot != null)
			{
				string before = TextOf(snapshot), now = CurrentText();
				bool newlineStays = now.Length >= before.Length && before.Length > 0 && now[before.Length - 1] == '\n';
				if (sawUnsafeExternal || newlineStays && (TagCount(state) > TagCount(snapshot) || now.Skip(before.Length).Any(ch => ch != ' ' && ch != '\t')))
				{
					state = snapshot;
					snapshot = null;
					return true;
				}
				if (!newlineStays)
					snapshot = null;
			}
			if (EndsInNewline())
			{
				if (!canContinue)
					snapshot = null;
				else if (snapshot == null)
					snapshot = state.Clone();
			}
			return false;
		}

		void Step()
		{
			Pointer p = state.top.p;
			if (p.c == null)
				return;
			object obj = p.Resolve();
			while (obj is Container entered)
			{
				Visit(entered, true);
				if (entered.content.Count == 0)
					break;
				p = new Pointer(entered, 0);
				obj = entered.content[0];
			}
			state.top.p = p;
			bool flow = Perform(obj);
			if (state.top.p.c == null)
				return;
			if (obj is ChoicePoint cp)
				ProcessChoice(cp);
			else if (!flow && obj != null && obj is not Container)
			{
				if (state.top.eval)
					state.evalStack.Add(obj);
				else if (obj is not Void)
					Out(obj is string or Glue or Tag ? obj : Text(obj));
			}
			NextContent();
		}

		void NextContent()
		{
			state.prev = state.top.p;
			if (state.diverted is Pointer d)
			{
				state.top.p = d;
				state.diverted = null;
				VisitChangedContainers();
				if (d.c != null)
					return;
			}
			// Running off the end of a function returns from it (with no value).
			if (!IncrementPointer() && state.top.type == "function")
			{
				PopFrame();
				if (state.top.eval)
					state.evalStack.Add(voidValue);
				if (state.top.p.c != null)
					NextContent();
			}
		}

		bool IncrementPointer()
		{
			Pointer p = state.top.p;
			p.i++;
			bool ok = true;
			while (p.i >= p.c.content.Count)
			{
				ok = false;
				Container ancestor = p.c.parent;
				int idx = ancestor?.content.IndexOf(p.c) ?? -1;
				if (idx < 0)
					break;
				p = new Pointer(ancestor, idx + 1);
				ok = true;
			}
			state.top.p = ok ? p : default;
			return ok;
		}

		void Visit(Container c, bool atStart)
		{
			// Bit 2 of flags, which tells the ink runtime to record turn indices, is ignored here.
			if ((c.flags & 1) != 0 && ((c.flags & 4) == 0 || atStart))
				state.visits[c] = VisitCount(c) + 1;
		}

		int VisitCount(Container c) => state.visits.TryGetValue(c, out int n) ? n : 0;

		// After a divert, counts a visit to every container newly entered on the way to the target.
		void VisitChangedContainers()
		{
			var previous = new HashSet<Container>();
			for (Container c = state.prev.Resolve() as Container ?? state.prev.c; c != null; c = c.parent)
				previous.Add(c);
			object child = state.top.p.Resolve();
			if (child == null)
				return;
			Container ancestor = state.top.p.c;
			bool atStart = true;
			while (ancestor != null && (!previous.Contains(ancestor) || (ancestor.flags & 4) != 0))
			{
				atStart &= ancestor.content.Count > 0 && ancestor.content[0] == child;
				Visit(ancestor, atStart);
				child = ancestor;
				ancestor = ancestor.parent;
			}
		}

		void ChoosePath(Pointer p)
		{
			state.choices.Clear();
			state.top.p = p;
			VisitChangedContainers();
		}

		void ForceEnd()
		{
			state.stack = new List<Frame> { new Frame { p = default } };
			state.choices.Clear();
			state.prev = default;
		}

		void TryFollowDefaultInvisibleChoice()
		{
			if (state.choices.Count == 0 || state.choices.Any(c => !c.invisibleDefault))
				return;
			Choice choice = state.choices[0];
			state.stack = choice.thread.Select(f => f.Clone()).ToList();
			ChoosePath(choice.target);
		}

		void ProcessChoice(ChoicePoint cp)
		{
			bool show = (cp.flags & 1) == 0 || Truthy(Pop());
			string choiceOnly = (cp.flags & 4) != 0 ? (string)Pop() : "", start = (cp.flags & 2) != 0 ? (string)Pop() : "";
			Resolve(cp.path, cp.parent, true, out Pointer target);
			if ((cp.flags & 16) != 0 && VisitCount(target.c) > 0)
				show = false;
			if (show)
				state.choices.Add(new Choice
				{
					text = (start + choiceOnly).Trim(' ', '\t'), target = target, invisibleDefault = (cp.flags & 8) != 0,
					thread = state.stack.Select(f => f.Clone()).ToList()
				});
		}

		bool Perform(object obj)
		{
			switch (obj)
			{
				case Divert d:
					if (d.conditional && !Truthy(Pop()))
						return true;
					if (d.kind == "x()")
					{
						CallExternal(d.target, d.args);
						return true;
					}
					if (d.variable)
					{
						var t = GetVariable(d.target) as DivertTarget ?? throw new StoryException("Variable " + d.target + " is not a divert target");
						state.diverted = PointerAt(t.path, t.parent);
					}
					else
						state.diverted = PointerAt(d.target, d.parent);
					if (d.kind != "->")
						state.stack.Add(new Frame { p = state.top.p, type = d.kind == "f()" ? "function" : "tunnel", functionStart = state.output.Count });
					return true;
				case VarRef r:
					Push(r.countPath != null ? VisitCount((Container)Resolve(r.countPath, r.parent, false, out _)) : GetVariable(r.name) ?? 0);
					return true;
				case Assign a:
					object value = Pop();
					if (a.isNew ? a.global : state.globals.ContainsKey(a.name))
						state.globals[a.name] = value;
					else
						state.top.temps[a.name] = value;
					return true;
				case Cmd c:
					Command(c);
					return true;
			}
			return false;
		}

		// Whitespace a function outputs last is dropped when it returns.
		void PopFrame()
		{
			if (state.top.type == "function")
				for (int i = state.output.Count - 1; i >= Math.Max(state.top.functionStart, 0); i--)
					if (state.output[i] is string t)
					{
						if (!IsWhitespace(t))
							break;
						state.output.RemoveAt(i);
					}
			state.stack.RemoveAt(state.stack.Count - 1);
		}

		object GetVariable(string name) => state.globals.TryGetValue(name, out object v) || state.top.temps.TryGetValue(name, out v) ? v : null;

		void CallExternal(string name, int argCount)
		{
			if (!externals.TryGetValue(name, out Func<object[], object> func))
			{
				// An unbound external falls back to the ink function of the same name whenever one
				// exists. The ink runtime falls back only when allowExternalFunctionFallbacks is
				// set, and otherwise throws.
				if (!HasFunction(name))
					throw new StoryException("Trying to call EXTERNAL function '" + name + "' which has not been bound.");
				state.stack.Add(new Frame { p = state.top.p, type = "function", functionStart = state.output.Count });
				state.diverted = new Pointer((Container)root.named[name], 0);
				return;
			}
			// External functions have side effects: while looking ahead past a newline, stop and rewind instead.
			if (snapshot != null)
			{
				// Every bound function is treated as unsafe during lookahead here. The ink runtime
				// rewinds only for functions bound with lookaheadSafe set to false.
				sawUnsafeExternal = true;
				return;
			}
			var args = new object[argCount];
			for (int i = argCount - 1; i >= 0; i--)
				args[i] = Pop();
			object result = func(args);
			Push(result == null ? voidValue : ToInkValue(result));
		}

		void Command(Cmd cmd)
		{
			switch (cmd.name)
			{
				case "ev": state.top.eval = true; break;
				case "/ev": state.top.eval = false; break;
				case "out":
					object v = Pop();
					if (v is not Void)
						Out(Text(v));
					break;
				case "pop": Pop(); break;
				case "du": Push(state.evalStack[state.evalStack.Count - 1]); break;
				case "nop": break;
				case "~ret":
				case "->->":
					object overrideTarget = cmd.name == "->->" ? Pop() : null;
					PopFrame();
					if (overrideTarget is DivertTarget t)
						state.diverted = PointerAt(t.path, t.parent);
					break;
				case "str":
					state.output.Add(beginString);
					state.top.eval = false;
					break;
				case "/str":
					Push(CollectSince(beginString));
					state.top.eval = true;
					break;
				case "#": state.output.Add(beginTag); break;
				case "/#":
					string tag = CollectSince(beginTag);
					if (!InStringEvaluation())
						state.output.Add(new Tag { text = tag });
					break;
				case "done": state.top.p = default; break;
				case "end": ForceEnd(); break;
				case "choiceCnt": Push(state.choices.Count); break;
				case "visit": Push(VisitCount(state.top.p.c) - 1); break;
				case "readc":
					var target = (DivertTarget)Pop();
					Push(VisitCount(PointerAt(target.path, target.parent).c));
					break;
				case "rnd":
					int max = AsInt(Pop()), min = AsInt(Pop());
					// RANDOM draws from one static, unseeded generator shared by all stories, and
					// a minimum above the maximum makes Random.Next throw. The ink runtime seeds
					// each draw from the story seed and the previous result, so its values can be
					// replayed and saved with the state. It throws a StoryException when the range
					// is empty.
					Push(random.Next(min, max + 1));
					break;
				case "seq":
					int count = AsInt(Pop()), seqCount = AsInt(Pop());
					// The shuffle is seeded only by the loop number here. The ink runtime also
					// mixes in a sum of the sequence's path characters and the story seed, so
					// shuffled orders need not match.
					var shuffle = new Random(seqCount / count);
					var order = Enumerable.Range(0, count).OrderBy(_ => shuffle.Next()).ToList();
					Push(order[seqCount % count]);
					break;
				// Control commands of the ink runtime that this switch lacks, such as turn, turns,
				// srnd, thread and the list commands, fall through to Operator and throw there.
				default: Operator(cmd.name); break;
			}
		}

		string CollectSince(Marker marker)
		{
			int start = state.output.LastIndexOf(marker);
			var sb = new StringBuilder();
			foreach (object o in state.output.Skip(start + 1))
				if (o is string s)
					sb.Append(s);
			state.output.RemoveRange(start, state.output.Count - start);
			return sb.ToString();
		}

		static readonly HashSet<string> binary = new HashSet<string> { "+", "-", "*", "/", "%", "POW", "MIN", "MAX", "==", "!=", "<", ">", "<=", ">=", "&&", "||", "?", "!?" };

		void Operator(string op)
		{
			// The ink runtime also has list operators and functions, such as the intersection ^
			// and LIST_COUNT; here they reach this throw.
			if (!binary.Contains(op) && op is not ("_" or "!" or "INT" or "FLOAT" or "FLOOR" or "CEILING"))
				throw new StoryException("ink feature not supported by this runtime: " + op);
			if (op is "_" or "!" or "INT" or "FLOAT" or "FLOOR" or "CEILING")
			{
				object x = Pop();
				Push(op switch
				{
					"_" => x is float f ? -f : -AsInt(x),
					"!" => !Truthy(x),
					"INT" => x is float f ? (int)f : AsInt(x),
					"FLOAT" => AsFloat(x),
					"FLOOR" => x is float f ? MathF.Floor(f) : AsInt(x),
					_ => x is float f ? MathF.Ceiling(f) : AsInt(x)
				});
				return;
			}
			object b = Pop(), a = Pop();
			if (a is string || b is string)
			{
				string x = Text(a), y = Text(b);
				Push(op switch
				{
					"+" => x + y, "==" => x == y, "!=" => x != y, "?" => x.Contains(y), "!?" => !x.Contains(y),
					_ => throw new StoryException("Operator " + op + " does not apply to strings")
				});
			}
			else if (a is float || b is float)
			{
				float x = AsFloat(a), y = AsFloat(b);
				Push(op switch
				{
					"+" => x + y, "-" => x - y, "*" => x * y, "/" => x / y, "%" => x % y, "POW" => MathF.Pow(x, y), "MIN" => Math.Min(x, y), "MAX" => Math.Max(x, y),
					"==" => x == y, "!=" => x != y, "<" => x < y, ">" => x > y, "<=" => x <= y, ">=" => x >= y, "&&" => x != 0 && y != 0, "||" => x != 0 || y != 0,
					_ => throw new StoryException("Unsupported ink operation " + op)
				});
			}
			else if (a is DivertTarget da && b is DivertTarget db && op is "==" or "!=")
				Push(op == "==" == (da.path == db.path));
			else
			{
				int x = AsInt(a), y = AsInt(b);
				Push(op switch
				{
					"+" => x + y, "-" => x - y, "*" => x * y, "/" => x / y, "%" => x % y, "POW" => MathF.Pow(x, y), "MIN" => Math.Min(x, y), "MAX" => Math.Max(x, y),
					"==" => x == y, "!=" => x != y, "<" => x < y, ">" => x > y, "<=" => x <= y, ">=" => x >= y, "&&" => x != 0 && y != 0, "||" => x != 0 || y != 0,
					_ => throw new StoryException("Unsupported ink operation " + op)
				});
			}
		}

		static int AsInt(object v) => v is bool b ? (b ? 1 : 0) : v is float f ? (int)f : (int)v;
		static float AsFloat(object v) => v is float f ? f : AsInt(v);
		static bool Truthy(object v) => v switch { bool b => b, int i => i != 0, float f => f != 0, string s => s.Length > 0, _ => false };
		static string Text(object v) => v switch { bool b => b ? "true" : "false", float f => f.ToString(CultureInfo.InvariantCulture), _ => v.ToString() };

		void Push(object v) => state.evalStack.Add(v);

		object Pop()
		{
			object v = state.evalStack[state.evalStack.Count - 1];
			state.evalStack.RemoveAt(state.evalStack.Count - 1);
			return v;
		}

		// ---- output stream: glue removes the newlines before it; newlines never lead or repeat

		void Out(object o)
		{
			List<object> os = state.output;
			if (o is Glue)
				TrimNewlines();
			else if (o is string s)
			{
				int glueAt = -1, functionStart = state.top.type == "function" ? state.top.functionStart : -1;
				for (int i = os.Count - 1; i >= 0; i--)
				{
					if (os[i] is Glue) { glueAt = i; break; }
					if (os[i] == beginString)
					{
						if (i >= functionStart) functionStart = -1;
						break;
					}
				}
				if (glueAt >= 0 || functionStart >= 0)
				{
					if (s == "\n")
						return;
					if (!IsWhitespace(s))
					{
						for (int i = os.Count - 1; i >= 0 && glueAt >= 0 && os[i] is not Marker; i--)
							if (os[i] is Glue)
								os.RemoveAt(i);
						for (int i = state.stack.Count - 1; i >= 0 && state.stack[i].type == "function"; i--)
							state.stack[i].functionStart = -1;
					}
				}
				else if (s == "\n" && (EndsInNewline() || !os.Any(x => x is string)))
					return;
			}
			os.Add(o);
		}

		void TrimNewlines()
		{
			List<object> os = state.output;
			int from = -1;
			for (int i = os.Count - 1; i >= 0; i--)
			{
				if (os[i] is Marker || os[i] is string t && !IsWhitespace(t))
					break;
				if (os[i] is "\n")
					from = i;
			}
			if (from >= 0)
				for (int i = os.Count - 1; i >= from; i--)
					if (os[i] is string)
						os.RemoveAt(i);
		}

		bool EndsInNewline()
		{
			for (int i = state.output.Count - 1; i >= 0; i--)
			{
				object o = state.output[i];
				if (o is Marker || o is string t && !IsWhitespace(t))
					return false;
				if (o is "\n")
					return true;
			}
			return false;
		}

		static bool IsWhitespace(string s) => s.All(char.IsWhiteSpace);

		bool InStringEvaluation() => state.output.Contains(beginString);

		static int TagCount(State s) => s.output.Count(o => o is Tag);

		string CurrentText() => TextOf(state);

		// The text of the output stream without tags, with runs of spaces collapsed and no spaces at line ends.
		static string TextOf(State s)
		{
			var raw = new StringBuilder();
			bool inTag = false;
			foreach (object o in s.output)
			{
				if (o == beginTag) inTag = true;
				else if (o is string t && !inTag) raw.Append(t);
			}
			var sb = new StringBuilder();
			int spaceStart = -1, lineStart = 0;
			for (int i = 0; i < raw.Length; i++)
			{
				char c = raw[i];
				bool space = c == ' ' || c == '\t';
				if (space && spaceStart == -1)
					spaceStart = i;
				if (!space)
				{
					if (c != '\n' && spaceStart > 0 && spaceStart != lineStart)
						sb.Append(' ');
					spaceStart = -1;
					if (c == '\n')
						lineStart = i + 1;
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}
}
