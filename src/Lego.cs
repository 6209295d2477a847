/*
 * Converts hex-grid moves into integer cell offsets on a grid where even and odd rows are shifted
 * against each other, so the same direction gives a different offset depending on the row.
 * GetCoord walks one or more steps from an origin and picks each step's offset through
 * HexaDirectionToVector. IntVector2 is the serializable integer pair used for those cells; it is a
 * reference type with coordinate-based equality and arithmetic.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

public class HexaDirection
{
	public enum HexaDirectionEnum
	{
		right 		= 1,
		right_up	= 0,
		right_down	= 2,
		left		= 4,
		left_up		= 5,
		left_down	= 3
	}

	/// <summary>
	/// The offset for each step is chosen from the row of the current cell, not the origin, so the
	/// parity can change along the path. For example, from (0,0) right_up adds (1,1) to reach
	/// (1,1); a second right_up from odd row 1 adds (0,1) to reach (1,2). An empty list returns the
	/// origin instance itself.
	/// </summary>
	static public IntVector2 GetCoord(IntVector2 origin, List<HexaDirectionEnum> directions)
	{
		var dest = origin;
		foreach(var d in directions)
		{
			dest += HexaDirectionToVector(dest,d);
		}

		return dest;
	}

	static public IntVector2 GetCoord(IntVector2 origin, HexaDirectionEnum direction)
	{
		return origin + HexaDirectionToVector(origin,direction);
	}

	static public List<HexaDirection> GetDirections(IntVector2 origin, IntVector2 target )
	{
		List<HexaDirection> dirs = new List<HexaDirection>();

		return dirs;
	}

	/// <summary>
	/// On even rows the diagonal neighbours sit at x and x+1; on odd rows they sit at x-1 and x. A
	/// negative odd y gives -1 from %, so it still falls into the odd branch. An unknown value logs
	/// an error and returns a zero offset, leaving the caller on the same cell.
	/// </summary>
	static IntVector2 HexaDirectionToVector(IntVector2 origin,HexaDirectionEnum dir)
	{
		if(origin.y % 2 == 0)
		{
			switch(dir)
			{
			case HexaDirectionEnum.right:
				return new IntVector2(1,0);
			case HexaDirectionEnum.right_up:
				return new IntVector2(1,1);
			case HexaDirectionEnum.right_down:
				return new IntVector2(1,-1);
			case HexaDirectionEnum.left:
				return new IntVector2(-1,0);
			case HexaDirectionEnum.left_up:
				return new IntVector2(0,1);
			case HexaDirectionEnum.left_down:
				return new IntVector2(0,-1);
			default:
				Debug.LogErrorFormat("No Direction such as {0}",dir);
				return IntVector2.zero;
			}
		}
		else
		{
			switch(dir)
			{
			case HexaDirectionEnum.right:
				return new IntVector2(1,0);
			case HexaDirectionEnum.right_up:
				return new IntVector2(0,1);
			case HexaDirectionEnum.right_down:
				return new IntVector2(0,-1);
			case HexaDirectionEnum.left:
				return new IntVector2(-1,0);
			case HexaDirectionEnum.left_up:
				return new IntVector2(-1,1);
			case HexaDirectionEnum.left_down:
				return new IntVector2(-1,-1);
			default:
				Debug.LogErrorFormat("No Direction such as {0}",dir);
				return IntVector2.zero;
			}
		}
	}
}

/// <summary>
/// Assigning this class shares the instance, but + and - always allocate a new one, and zero and
/// one build a fresh instance on each read, so mutating a result never changes its operands.
/// </summary>
[System.Serializable]
public class IntVector2
{
	public int x;
	public int y;

	public IntVector2(int _x, int _y)
	{
		x = _x; y = _y;
	}

	public static IntVector2 zero
	{
		get { return new IntVector2(0,0);}
	}

	public static IntVector2 one
	{
		get { return new IntVector2(1,1);}
	}

	public override bool Equals (object obj)
	{
		if(obj == null)
			return false;
		
		IntVector2 c = obj as IntVector2;
		if((object)c == null)
			return false;
		
		return x == c.x && y == c.y;
	}

	public override string ToString ()
	{
		return string.Format ("({0}, {1})", x, y);
	}

	public static IntVector2 operator + (IntVector2 lhs,IntVector2 rhs)
	{
		return new IntVector2(lhs.x + rhs.x,lhs.y + rhs.y);
	}

	public static IntVector2 operator - (IntVector2 lhs,IntVector2 rhs)
	{
		return new IntVector2(lhs.x - rhs.x,lhs.y - rhs.y);
	}

	/// <summary>
	/// The casts to object force a reference comparison with null; without them the check would
	/// call this operator again and recurse.
	/// </summary>
	public static bool operator == (IntVector2 lhs,IntVector2 rhs)
	{
		if(System.Object.ReferenceEquals(lhs,rhs))
			return true;
		
		if((object)lhs == null || (object)rhs == null)
			return false;
		
		return lhs.x == rhs.x && lhs.y == rhs.y;
	}

	public static bool operator != (IntVector2 lhs,IntVector2 rhs)
	{
		return !(lhs == rhs);
	}
}
