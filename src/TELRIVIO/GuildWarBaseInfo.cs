/*
 * Reads guild-war settings from the "GuildWarBaseInfo" JSON table. The constructor looks up the
 * camera, resource and battle sections once and keeps them in fields. Each getter then reads one
 * value from its section and returns 0 when that section is null.
 */
using UnityEngine;
using LitJson;

namespace TELRIVIO
{
public class GuildWarBaseInfo : BaseJsonIO<GuildWarBaseInfo>
{
    private static readonly string FILE_NAME		= "GuildWarBaseInfo";

    private static readonly string RESOURCES        = "Resources";
    private static readonly string MOVE_RESOURCES	= "MoveResources";
    private static readonly string DEC_RESOURCES	= "DecResources";
    private static readonly string DEX_CANCLE_RESOURCES	= "DecCancelResources";
    private static readonly string REAL_TIEMATT_RESOURECES	= "RealtimeAttResources";

    private static readonly string RESOURCES_PROPERTIES	= "ResourcesProperties";
    private static readonly string CAMERA_PROPERTIES	= "CameraProperties";
    private static readonly string BATTLE_PROPERTIES	= "BattleProperties";

	private static readonly string CAMERA_MOVE_SPEED = "CameraMoveSpeed";
    private static readonly string CAMERA_ZOOM_SPEED = "CameraZoomSpeed";
    private static readonly string CAMERA_ZOOM_MIN = "CameraZoomMin";
    private static readonly string CAMERA_ZOOM_MAX = "CameraZoomMax";

    private JsonData CameraData;
    private JsonData ResourceData;
    private JsonData BattleData;

    public GuildWarBaseInfo()
    {
        Load(FILE_NAME);

        // Fetched once at construction, so the getters never re-read the root table.
        CameraData = data[CAMERA_PROPERTIES];
        ResourceData = data[RESOURCES_PROPERTIES];

        BattleData = data[BATTLE_PROPERTIES];
    }

	public int GetResources()
	{
        if (ResourceData == null)
            return 0;

        // Only the section is null-checked; the value inside it is cast directly.
        return (int)ResourceData[RESOURCES];
	}

    /// <summary>
    /// Reads MoveResources from the same section as GetResources.
    /// </summary>
    public int MoveResource()
    {
        if (ResourceData == null)
            return 0;

        return (int)ResourceData[MOVE_RESOURCES];
    }

    public float GetCameraMoveSpeed()
    {
        if (CameraData == null)
            return 0;

        return (float)CameraData[CAMERA_MOVE_SPEED];
    }

    public float GetCameraZoomSpeed()
    {
        if (CameraData == null)
            return 0;

        return (float)CameraData[CAMERA_ZOOM_SPEED];
    }

    public float GetCameraZoomMax()
    {
        if (CameraData == null)
            return 0;

        return (float)CameraData[CAMERA_ZOOM_MAX];
    }

    /// <summary>
    /// Min and max are read independently; nothing here checks that min does not exceed max.
    /// </summary>
    public float GetCameraZoomMin()
    {
        if (CameraData == null)
            return 0;

        return (float)CameraData[CAMERA_ZOOM_MIN];
    }
}
}
