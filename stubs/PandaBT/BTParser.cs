// Stand-in for Panda BT (behaviour-tree plug-in): the script parser. A script is indented lines; a line holds
// a node and, after a composite keyword, optional children on the same line; deeper-indented lines below a
// node are its children. Nodes: tree("Name") (a definition at the left margin, a reference elsewhere),
// sequence, fallback, not, while, repeat [n], Succeed, Fail, and task calls
// with literal arguments, written Name(1, 2.5, "text", true) or Name 1 2.5 "text" true. // starts a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Panda
{
    /// <summary>
    /// Parses the scripts with its own tokenizer into node objects and binds each task name by
    /// reflection to a [Task] method on the owner's components. Its switch knows only the keywords
    /// tree, sequence, fallback, not, while and repeat. Panda BT also has parallel, race, random
    /// and mute nodes; this stub does not treat those words as nodes but looks them up as task
    /// names, which logs an error unless a component has a [Task] method of that name.
    /// </summary>
    internal sealed class BTParser
    {
        private enum TokenKind
        {
            Word,
            Number,
            String,
            Open,
            Close,
            Comma
        }

        private struct Token
        {
            public TokenKind Kind;
            public string Text;
        }

        private sealed class Literal
        {
            public object Value;
            public bool IsInteger;
        }

        private sealed class Line
        {
            public int Indent;
            public BTNode Node;
        }

        private readonly PandaBehaviour _owner;
        private readonly List<BTTree> _trees = new List<BTTree>();
        private readonly List<BTTreeRef> _references = new List<BTTreeRef>();
        private List<BTNode> _nodes;

        public readonly List<string> Errors = new List<string>();

        public BTParser(PandaBehaviour owner)
        {
            _owner = owner;
        }

        /// <summary>Parses every source; returns the root tree ("Root", else the first) or null.</summary>
        public BTNode Parse(List<string> sources, List<BTNode> nodes)
        {
            _nodes = nodes;
            foreach (string source in sources)
            {
                ParseSource(source);
            }

            foreach (BTTreeRef reference in _references)
            {
                reference.Target = _trees.Find(t => t.Name == reference.Name);
                if (reference.Target == null)
                {
                    Errors.Add("line " + reference.Line + ": no tree named \"" + reference.Name + "\"");
                }
            }
            foreach (BTNode node in nodes)
            {
                CheckChildren(node);
            }

            if (Errors.Count > 0 || _trees.Count == 0)
            {
                if (_trees.Count == 0)
                {
                    Errors.Add("no tree defined");
                }
                return null;
            }
            return _trees.Find(t => t.Name == "Root") ?? _trees[0];
        }

        private void CheckChildren(BTNode node)
        {
            int count = node.Children.Count;
            string kind = node.GetType().Name.Substring(2).ToLowerInvariant();
            bool ok = true;
            if (node is BTTree || node is BTNot || node is BTRepeat)
            {
                ok = count == 1;
            }
            else if (node is BTWhile)
            {
                ok = count == 2;
            }
            else if (node is BTComposite)
            {
                ok = count >= 1;
            }
            else
            {
                ok = count == 0;
            }
            if (!ok)
            {
                Errors.Add("line " + node.Line + ": " + kind + " has " + count + " children");
            }
        }

        private void ParseSource(string source)
        {
            List<Line> stack = new List<Line>();
            string[] lines = source.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                int lineNumber = i + 1;
                List<Token> tokens;
                int indent;
                if (!Tokenize(lines[i], lineNumber, out tokens, out indent) || tokens.Count == 0)
                {
                    continue;
                }

                while (stack.Count > 0 && stack[stack.Count - 1].Indent >= indent)
                {
                    stack.RemoveAt(stack.Count - 1);
                }
                BTNode parent = stack.Count > 0 ? stack[stack.Count - 1].Node : null;

                int position = 0;
                BTNode node = ParseNode(tokens, ref position, lineNumber, parent == null);
                if (node == null)
                {
                    continue;
                }
                // Children written on the same line after a composite keyword.
                BTNode last = node;
                while (position < tokens.Count)
                {
                    if (node is BTTask || node is BTTreeRef)
                    {
                        Errors.Add("line " + lineNumber + ": unexpected \"" + tokens[position].Text + "\"");
                        break;
                    }
                    BTNode child = ParseNode(tokens, ref position, lineNumber, false);
                    if (child == null)
                    {
                        break;
                    }
                    last.Children.Add(child);
                    if (last is BTNot || last is BTRepeat)
                    {
                        last = child;
                    }
                }

                if (parent == null)
                {
                    if (!(node is BTTree))
                    {
                        Errors.Add("line " + lineNumber + ": a node outside of any tree");
                        continue;
                    }
                    _trees.Add((BTTree)node);
                }
                else
                {
                    parent.Children.Add(node);
                }
                stack.Add(new Line { Indent = indent, Node = node });
            }
        }

        private BTNode ParseNode(List<Token> tokens, ref int position, int lineNumber, bool topLevel)
        {
            Token head = tokens[position++];
            if (head.Kind != TokenKind.Word)
            {
                Errors.Add("line " + lineNumber + ": expected a node, found \"" + head.Text + "\"");
                return null;
            }
            List<Literal> args = ParseArguments(tokens, ref position, lineNumber);
            if (args == null)
            {
                return null;
            }

            BTNode node;
            switch (head.Text)
            {
                case "tree":
                    if (args.Count != 1 || !(args[0].Value is string))
                    {
                        Errors.Add("line " + lineNumber + ": tree needs a name");
                        return null;
                    }
                    if (topLevel)
                    {
                        node = new BTTree { Name = (string)args[0].Value };
                    }
                    else
                    {
                        BTTreeRef reference = new BTTreeRef { Name = (string)args[0].Value };
                        _references.Add(reference);
                        node = reference;
                    }
                    break;
                case "sequence":
                    node = new BTComposite(Status.Failed);
                    break;
                case "fallback":
                    node = new BTComposite(Status.Succeeded);
                    break;
                case "not":
                    node = new BTNot();
                    break;
                case "while":
                    node = new BTWhile();
                    break;
                case "repeat":
                    node = new BTRepeat { Count = args.Count > 0 ? Convert.ToInt32(args[0].Value, CultureInfo.InvariantCulture) : 0 };
                    break;
                default:
                    node = BindTask(head.Text, args, lineNumber);
                    break;
            }
            node.Owner = _owner;
            node.Line = lineNumber;
            _nodes.Add(node);
            return node;
        }

        private List<Literal> ParseArguments(List<Token> tokens, ref int position, int lineNumber)
        {
            List<Literal> args = new List<Literal>();
            if (position < tokens.Count && tokens[position].Kind == TokenKind.Open)
            {
                position++;
                bool expectValue = true;
                while (true)
                {
                    if (position >= tokens.Count)
                    {
                        Errors.Add("line " + lineNumber + ": missing )");
                        return null;
                    }
                    Token token = tokens[position++];
                    if (token.Kind == TokenKind.Close)
                    {
                        return args;
                    }
                    if (token.Kind == TokenKind.Comma && !expectValue)
                    {
                        expectValue = true;
                        continue;
                    }
                    Literal literal = expectValue ? ToLiteral(token) : null;
                    if (literal == null)
                    {
                        Errors.Add("line " + lineNumber + ": bad argument \"" + token.Text + "\"");
                        return null;
                    }
                    args.Add(literal);
                    expectValue = false;
                }
            }
            while (position < tokens.Count)
            {
                Literal literal = ToLiteral(tokens[position]);
                if (literal == null)
                {
                    break;
                }
                args.Add(literal);
                position++;
            }
            return args;
        }

        private static Literal ToLiteral(Token token)
        {
            switch (token.Kind)
            {
                case TokenKind.String:
                    return new Literal { Value = token.Text };
                case TokenKind.Number:
                    bool isInteger = token.Text.IndexOf('.') < 0 && token.Text.IndexOf('e') < 0 && token.Text.IndexOf('E') < 0;
                    return new Literal { Value = double.Parse(token.Text, CultureInfo.InvariantCulture), IsInteger = isInteger };
                case TokenKind.Word:
                    if (token.Text == "true")
                    {
                        return new Literal { Value = true };
                    }
                    if (token.Text == "false")
                    {
                        return new Literal { Value = false };
                    }
                    return null;
                default:
                    return null;
            }
        }

        private BTNode BindTask(string name, List<Literal> args, int lineNumber)
        {
            BTTask task = new BTTask { Name = name };
            foreach (MonoBehaviour component in _owner.GetComponents<MonoBehaviour>())
            {
                if (component == null)
                {
                    continue;
                }
                for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (method.Name != name || method.GetCustomAttribute<Task>() == null)
                        {
                            continue;
                        }
                        object[] converted = ConvertArguments(method, args);
                        if (converted != null && (method.ReturnType == typeof(bool) || method.ReturnType == typeof(void)))
                        {
                            task.Target = method.IsStatic ? null : component;
                            task.Method = method;
                            task.Arguments = converted;
                            return task;
                        }
                    }
                }
            }

            if (args.Count == 0 && (name == "Succeed" || name == "Fail"))
            {
                task.Constant = name == "Succeed" ? Status.Succeeded : Status.Failed;
                return task;
            }
            Errors.Add("line " + lineNumber + ": no [Task] " + name + " taking " + args.Count + " argument(s) of these types on " + _owner.name);
            return task;
        }

        private static object[] ConvertArguments(MethodInfo method, List<Literal> args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            if (parameters.Length != args.Count)
            {
                return null;
            }
            object[] converted = new object[args.Count];
            for (int i = 0; i < args.Count; i++)
            {
                Type type = parameters[i].ParameterType;
                object value = args[i].Value;
                if (type == typeof(string) && value is string || type == typeof(bool) && value is bool)
                {
                    converted[i] = value;
                }
                else if (value is double && type == typeof(int) && args[i].IsInteger)
                {
                    converted[i] = (int)(double)value;
                }
                else if (value is double && type == typeof(float))
                {
                    converted[i] = (float)(double)value;
                }
                else if (value is double && type == typeof(double))
                {
                    converted[i] = value;
                }
                else
                {
                    return null;
                }
            }
            return converted;
        }

        private bool Tokenize(string line, int lineNumber, out List<Token> tokens, out int indent)
        {
            tokens = new List<Token>();
            indent = 0;
            int i = 0;
            while (i < line.Length && (line[i] == ' ' || line[i] == '\t'))
            {
                indent += line[i] == '\t' ? 4 - indent % 4 : 1;
                i++;
            }
            while (i < line.Length)
            {
                char c = line[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '/' && i + 1 < line.Length && line[i + 1] == '/')
                {
                    break;
                }
                else if (c == '(' || c == ')' || c == ',')
                {
                    tokens.Add(new Token { Kind = c == '(' ? TokenKind.Open : c == ')' ? TokenKind.Close : TokenKind.Comma, Text = c.ToString() });
                    i++;
                }
                else if (c == '"')
                {
                    StringBuilder text = new StringBuilder();
                    i++;
                    while (i < line.Length && line[i] != '"')
                    {
                        if (line[i] == '\\' && i + 1 < line.Length)
                        {
                            i++;
                        }
                        text.Append(line[i]);
                        i++;
                    }
                    if (i >= line.Length)
                    {
                        Errors.Add("line " + lineNumber + ": unterminated string");
                        return false;
                    }
                    i++;
                    tokens.Add(new Token { Kind = TokenKind.String, Text = text.ToString() });
                }
                else if (char.IsDigit(c) || (c == '-' || c == '.') && i + 1 < line.Length && (char.IsDigit(line[i + 1]) || line[i + 1] == '.'))
                {
                    int start = i;
                    i++;
                    while (i < line.Length && (char.IsDigit(line[i]) || line[i] == '.' || line[i] == 'e' || line[i] == 'E' ||
                        (line[i] == '-' || line[i] == '+') && (line[i - 1] == 'e' || line[i - 1] == 'E')))
                    {
                        i++;
                    }
                    tokens.Add(new Token { Kind = TokenKind.Number, Text = line.Substring(start, i - start) });
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < line.Length && (char.IsLetterOrDigit(line[i]) || line[i] == '_'))
                    {
                        i++;
                    }
                    tokens.Add(new Token { Kind = TokenKind.Word, Text = line.Substring(start, i - start) });
                }
                else
                {
                    Errors.Add("line " + lineNumber + ": unexpected character '" + c + "'");
                    return false;
                }
            }
            return true;
        }
    }
}
