/*
 * Dresses one cell of a brick: it picks the sprite from the brick's sprite name and the character
 * at index 6 of its Id, and styles the edge sprites from the edge flags built by
 * LegoBrick.CreateBrick.
 */
using UnityEngine;

public class LegoBrickCell : MonoBehaviour 
{

	[UnityEngine.SerializeField]
	private UISprite sprite;
	[UnityEngine.SerializeField]
	private UILabel label;
	[UnityEngine.SerializeField]
	private UISprite []edges;

	public IntVector2 coord {get; private set;}

	public static readonly Color atk = new Color(88f/255f, 24f/255f, 24f/255f);
	public static readonly Color def = new Color(16f/255f, 51f/255f, 67f/255f);
	public static readonly Color hp = new Color(78f/255f, 35f/255f, 70f/255f);
	public static readonly Color bal = new Color(21f/255f, 59f/255f, 50f/255f);

	public void SetBrick(LegoBrickInst inst, IntVector2 coordinate, int[] edgeInfo, int depth = -1)
	{
		sprite.spriteName = inst.SpriteName + "_" + inst.Id.Substring(6, 1);
		coord = coordinate;

		// A given depth puts the fill one above its edges.
		if(depth != -1)
			sprite.depth = depth + 1; 
		
		for(int i = 0; i < edges.Length; i++)
		{
			edges[i].spriteName = "edge" + i.ToString();
			// Outer edges (flag 1) are drawn black above the fill. Shared edges are tinted with
			// the brick's family colour one depth lower, and keep their current colour if no
			// family substring matches.
			if(edgeInfo[i] == 1)
			{
				edges[i].depth = 5;
				edges[i].color = Color.black;
			}
			else
			{
				edges[i].depth = 4;
				if(inst.SpriteName.Contains("atk_"))
				{
					edges[i].color = atk;
				}
				else if(inst.SpriteName.Contains("def_"))
				{
					edges[i].color = def;
				}
				else if(inst.SpriteName.Contains("hp_"))
				{
					edges[i].color = hp;
				}
				else if(inst.SpriteName.Contains("bal_"))
				{
					edges[i].color = bal;
				}
			}

			if(depth != -1)
				edges[i].depth = depth;
		}
	}
}
