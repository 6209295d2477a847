using System;
using System.Globalization;

/// <summary>
/// Evaluates the level formulas of the design data (DesignFactorItem.expression), e.g. "120 + 10 *
/// lv" or "2+0.1*lv": numbers, a minus sign, + and * (before +), and a name, which stands for the
/// skill level. A formula that cannot be read logs an error and gives 0.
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

		// expression := term ('+' term)*
		public double ParseExpression()
		{
			double value = ParseTerm();
			while (Accept('+'))
			{
				value += ParseTerm();
			}
			return value;
		}

		// term := primary ('*' primary)*;  primary := '-' primary | number | name
		double ParseTerm()
		{
			double value = ParsePrimary();
			while (Accept('*'))
			{
				value *= ParsePrimary();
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

			// A negative value such as the -1 of an unlimited UsableCount.
			if (Accept('-'))
			{
				return -ParsePrimary();
			}

			char c = Current;
			if (char.IsDigit(c) || c == '.')
			{
				int start = Pos;
				while (!AtEnd && (char.IsDigit(Current) || Current == '.'))
				{
					++Pos;
				}
				return double.Parse(Text.Substring(start, Pos - start), NumberStyles.Float, CultureInfo.InvariantCulture);
			}

			if (char.IsLetter(c) || c == '_')
			{
				while (!AtEnd && (char.IsLetterOrDigit(Current) || Current == '_'))
				{
					++Pos;
				}
				return Level;
			}

			throw new FormatException("unexpected '" + c + "'");
		}
	}
}
