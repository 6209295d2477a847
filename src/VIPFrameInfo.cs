/*
 * Returns the int array stored at a level's position in the loaded frame table. It returns an
 * empty array when the level exceeds the table's count or when the lookup or conversion throws.
 */
using UnityEngine;

using LitJson;

public class VIPFrameInfo : BaseJsonIO<VIPFrameInfo>
{
    private static readonly string FILE_NAME = "VIPFrameInfo";
    public VIPFrameInfo()
    {
        Load(FILE_NAME);
    }

    public int[] GetFrameData(int level)
    {
        try
        {
            if (data.Count >= level)
            {
                return JsonMapper.ToObject<int[]>(data[level].ToJson());
            }
            else
            {
                return new int[0];
            }
        }
        catch
        {
            return new int[0];
        }
    }
}
