/*
 * Abstract base that only carries a tile generator reference for subclasses.
 */
using UnityEngine;
using LitJson;

public abstract class BaseTileController : MonoBehaviour
{
    public TileGenerator tileGenerator;
}
