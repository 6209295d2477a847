using System;
using System.Globalization;

/// <summary>
/// Evaluates the level formulas of the design data (DesignFactorItem.expression), e.g. "120 + 15 *
/// lv" or "floor(lv / 10) * 0.5". Any name that is not a function stands for the skill level.
/// Numbers, + - * / % ^ (power), parentheses, unary signs and the functions floor, ceil, round,
/// abs, sqrt, min, max, pow are understood. A formula that cannot be read logs an error and gives 0.
/// </summary>
public static class SkillFactorInterpreter
{
	public static float Eval(string expression, int lv)
	{
		if (string.IsNullOrEmpty(expression))
		{
			return 0f;
		}

		try
		{
			var parser = new Parser(expression, lv);
			double value = parser.ParseExpression();
			parser.SkipSpaces();
			if (!parser.AtEnd)
			{
				throw new FormatException("unexpected '" + parser.Current + "'");
			}
			return (float)value;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogErrorFormat("Invalid skill factor expression \"{0}\": {1}", expression, e.Message);
			return 0f;
		}
	}

	class Parser
	{
		readonly string Text;
		readonly int Level;
		int Pos;

		public Parser(string text, int level)
		{
			Text = text;
			Level = level;
		}

		public bool AtEnd { get { return Pos >= Text.Length; } }

		public char Current { get { return Text[Pos]; } }

		public void SkipSpaces()
		{
			while (!AtEnd && char.IsWhiteSpace(Current))
			{
				++Pos;
			}
		}

		bool Accept(char c)
		{
			SkipSpaces();
			if (!AtEnd && Current == c)
			{
				++Pos;
				return true;
			}
			return false;
		}

		// expression := term (('+' | '-') term)*
		public double ParseExpression()
		{
			double value = ParseTerm();
			while (true)
			{
				if (Accept('+'))
				{
					value += ParseTerm();
				}
				else if (Accept('-'))
				{
					value -= ParseTerm();
				}
				else
				{
					return value;
				}
			}
		}

		// term := unary (('*' | '/' | '%') unary)*
		double ParseTerm()
		{
			double value = ParseUnary();
			while (true)
			{
				if (Accept('*'))
				{
					value *= ParseUnary();
				}
				else if (Accept('/'))
				{
					value /= ParseUnary();
				}
				else if (Accept('%'))
				{
					value %= ParseUnary();
				}
				else
				{
					return value;
				}
			}
		}

		// unary := ('+' | '-') unary | power
		double ParseUnary()
		{
			if (Accept('-'))
			{
				return -ParseUnary();
			}
			if (Accept('+'))
			{
				return ParseUnary();
			}
			return ParsePower();
		}

		// power := primary ('^' unary)?   (right associative)
		double ParsePower()
		{
			double value = ParsePrimary();
			if (Accept('^'))
			{
				value = Math.Pow(value, ParseUnary());
			}
			return value;
		}

		double ParsePrimary()
		{
			SkipSpaces();
			if (AtEnd)
			{
				throw new FormatException("unexpected end");
			}

			if (Accept('('))
			{
				double value = ParseExpression();
				Expect(')');
				return value;
			}

			char c = Current;
			if (char.IsDigit(c) || c == '.')
			{
				int start = Pos;
				while (!AtEnd && (char.IsDigit(Current) || Current == '.'))
				{
					++Pos;
				}
				// Exponent form such as 1e-3.
				if (!AtEnd && (Current == 'e' || Current == 'E'))
				{
					int save = Pos;
					++Pos;
					if (!AtEnd && (Current == '+' || Current == '-'))
					{
						++Pos;
					}
					if (!AtEnd && char.IsDigit(Current))
					{
						while (!AtEnd && char.IsDigit(Current))
						{
							++Pos;
						}
					}
					else
					{
						Pos = save;
					}
				}
				return double.Parse(Text.Substring(start, Pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
			}

			if (char.IsLetter(c) || c == '_')
			{
				int start = Pos;
				while (!AtEnd && (char.IsLetterOrDigit(Current) || Current == '_'))
				{
					++Pos;
				}
				string name = Text.Substring(start, Pos - start);
				if (Accept('('))
				{
					return CallFunction(name.ToLowerInvariant());
				}
				return Level;
			}

			throw new FormatException("unexpected '" + c + "'");
		}

		void Expect(char c)
		{
			if (!Accept(c))
			{
				throw new FormatException("'" + c + "' expected");
			}
		}

		double CallFunction(string name)
		{
			double a = ParseExpression();
			double b = 0;
			bool two = false;
			if (Accept(','))
			{
				b = ParseExpression();
				two = true;
			}
			Expect(')');

			switch (name)
			{
			case "floor": return Math.Floor(a);
			case "ceil": return Math.Ceiling(a);
			case "round": return Math.Round(a, MidpointRounding.AwayFromZero);
			case "abs": return Math.Abs(a);
			case "sqrt": return Math.Sqrt(a);
			case "min": return two ? Math.Min(a, b) : a;
			case "max": return two ? Math.Max(a, b) : a;
			case "pow": return Math.Pow(a, b);
			default:
				throw new FormatException("unknown function " + name);
			}
		}
	}
}
