/*
 * Keeps a 2D tile grid over the world's XZ plane, where each tile counts stacked walls and lists
 * the mobs standing on it, and answers spatial queries against it. World positions map to tiles by
 * dividing x and z by the tile size and clamping to the grid, so any position resolves to some
 * tile. One pathfinding grid per MobRace value mirrors walkability, and SetWallAt keeps those
 * grids in step with the tiles and bumps a version counter when a tile's wall state flips.
 * InitManager must run before any query, and mobs enter and leave tiles through RegisterMob,
 * UpdateMobTile and UnregisterMob, which keep each tile's list and count matched.
 */
using UnityEngine;
using System.Collections.Generic;
using EpPathFinding;
using FrimaEngine;

public class BlockType
{
	/// <summary>
	/// Plain pair of a wall flag and a height value, both public fields with no behaviour of their
	/// own.
	/// </summary>
	public bool wall;
	public int height;
}

/// <summary>
/// One grid cell: mX and mY are its indices in GridManager's array, and the eight neighbour links
/// are filled by GridManager.InitGrid.
/// </summary>
public class GridTile
{
    public int mX;
    public int mY;
    /// <summary>
    /// Mobs currently registered on this tile; GridManager adds and removes entries together with
    /// changes to mMobCount.
    /// </summary>
    public List<Mob> mCharacterList;
    public bool mWall;
    /// <summary>
    /// Kept equal to the list's size by the register, update and unregister paths; the queries test
    /// it before touching the list.
    /// </summary>
    public int mMobCount;
    /// <summary>
    /// Number of SetWallAt(true) calls not yet matched by SetWallAt(false); mWall stays true while
    /// this is above zero.
    /// </summary>
    public int mWallHeight;
    /// <summary>
    /// Cached result of GetWorldPositionByGridPos, filled on the first read of WorldPos.
    /// </summary>
    Vector3 m_WorldPos;
    GridManager m_GridManager;
    bool m_WorldPosCalculated = false;

    /// <summary>
    /// Top means y + 1 and Down means y - 1; a link stays null when that neighbour would fall
    /// outside the grid.
    /// </summary>
    public GridTile m_Left;
    public GridTile m_Right;
    public GridTile m_Top;
    public GridTile m_Down;

    public GridTile m_TopLeft;
    public GridTile m_TopRight;
    public GridTile m_DownLeft;
    public GridTile m_DownRight;

    /// <summary>
    /// Clears mobs and wall state only; coordinates, neighbour links and the cached world position
    /// stay, and pathfinding walkability is reset separately by GridManager.ResetGrid.
    /// </summary>
    public void Reset()
    {
        mCharacterList.Clear();
        mWall = false;
        mMobCount = 0;
        mWallHeight = 0;
        mWallHeight = 0;
    }

    public bool CanWalk()
    {
        return !mWall;
    }

    /// <summary>
    /// Computed on first access through the singleton and then returned from the cache, so it keeps
    /// the tile size that was in effect at that first read.
    /// </summary>
    public Vector3 WorldPos
    {
        get
        {
            if(!m_WorldPosCalculated)
            {
                m_GridManager = GridManager.Instance;
                m_WorldPos = m_GridManager.GetWorldPositionByGridPos(mX, mY);
                m_WorldPosCalculated = true;
            }

            return m_WorldPos;
        }
    }

    public Point ToPoint() { return new Point(mX, mY); }

    /// <summary>
    /// Drops the mob list and the manager reference; after this mCharacterList is null, so Reset on
    /// the same tile would throw.
    /// </summary>
    public void Destroy()
    {
        if (mCharacterList != null)
        {
            mCharacterList.Clear();
            mCharacterList = null;
        }

            
        m_GridManager = null;
    }
}

/// <summary>
/// Value-type grid coordinate; y is the grid row, which corresponds to world z.
/// </summary>
public struct Point
{
    public int x;
    public int y;

    public Point(int aX, int aY){ x = aX; y = aY; }
}
/// <summary>
/// Singleton owning the tile array, the per-race pathfinding grids and the raycaster, all built in
/// InitManager and released in OnDestroy.
/// </summary>
public class GridManager : MonoSingleton<GridManager>, IManager
{
    /// <summary>
    /// Grid width in world units, set once in InitManager as m_GridSizeX * m_TileSize.
    /// </summary>
    public float m_WorldWidth
    {
        get;
        private set;
    }

    public float m_WorldDepth
    {
        get;
        private set;
    }

    /// <summary>
    /// Grid dimensions in tiles and the tile edge in world units; they must be set before
    /// InitManager because the array size and all world-to-tile conversions come from them.
    /// </summary>
    public int m_GridSizeX;
    public int m_GridSizeY;
    public int m_TileSize;
    GridTile[,] m_Grid;
    Dictionary<Mob, Point> m_MobToTile;

    bool m_Initialized = false;
    /// <summary>
    /// Incremented by ResetGrid and by SetWallAt whenever a tile flips between wall and walkable,
    /// so a reader can compare it against a value stored earlier to tell whether walls changed
    /// since.
    /// </summary>
    uint m_WallVersion = 0;//Define the number of changes in the walkable grid.
    #region custom
    HeightmapParser m_HeightmapParser = null;
    /// <summary>
    /// One StaticGrid and one JumpPointParam per MobRace value, at the list position FindPath
    /// reaches with (int)race; SetWallAt and ResetGrid write walkability into every grid in this
    /// list.
    /// </summary>
    List<StaticGrid> m_SearchGridList;
    List<JumpPointParam> m_JumpPointParamList;
    RayCast2D m_RayCaster;
    #endregion
    #region Debug
    /// <summary>
    /// Scratch reference reused across iterations of the repulsion scan.
    /// </summary>
    GridTile m_TmpTile = null;
    #endregion

    protected override void Init()
    {
    }

    /// <summary>
    /// Returns the tile's live list, not a copy; indices are not clamped, so out-of-range values
    /// throw IndexOutOfRangeException.
    /// </summary>
    public List<Mob> GetCharacterFromTile(int aX,int aY) {

        return m_Grid [aX,aY].mCharacterList;
    }

    public uint WallChangeNumber
    {
        get
        {
            return m_WallVersion;
        }
    }

    public void UpdateManager(float aDeltaTime)
    {
    }

    /// <summary>
    /// Goes through GetTileFromPosition, so positions off the grid yield the nearest edge tile
    /// rather than throwing.
    /// </summary>
    public GridTile GetGridTileByWorldPosition(Vector3 aWorldPos)
    {
        Point lGridPos = GetTileFromPosition(aWorldPos);
        return m_Grid[lGridPos.x, lGridPos.y];
    }

    /// <summary>
    /// Centre of the tile at height 0; with m_TileSize 2, tile (3, 1) gives (7, 0, 3).
    /// </summary>
    public Vector3 GetWorldPositionByGridPos(int aX, int aY)
    {
        return new Vector3((aX + 0.5f) * m_TileSize, 0, (aY + 0.5f) * m_TileSize);
    }
    public Vector3 GetRandomWorldPosition()
    {
        // The integer Random.Range excludes its upper bound, so every tile, the border wall tiles
        // included, can be picked.
        int lX = UnityEngine.Random.Range(0, m_GridSizeX);
        int lY = UnityEngine.Random.Range(0, m_GridSizeY);

        return GetWorldPositionByGridPos(lX, lY);
    }

    /// <summary>
    /// Order matters: the grid must exist before the search grids that wrap it, and
    /// SetSurroundingWall writes into m_SearchGridList, so InitPathfinding has to run before it.
    /// </summary>
    public void InitManager()
    {
        m_MobToTile = new Dictionary<Mob, Point>();
        m_WorldWidth = m_GridSizeX * m_TileSize;
        m_WorldDepth = m_GridSizeY * m_TileSize;
        m_RayCaster = new RayCast2D();

        InitGrid();
        InitPathfinding();
        SetSurroundingWall();
        m_HeightmapParser = FindObjectOfType<HeightmapParser>();   //Dirty but effective.
        m_UseNewRepulsion = true;
        m_Initialized = true;
    }

    /// <summary>
    /// ResetGrid clears every wall, the border included, so the border is laid down again
    /// afterwards; the arrays and search grids stay allocated.
    /// </summary>
    public void CleanupBeforeSceneClosure()
    {
        ResetGrid();
        SetSurroundingWall();
    }

    public bool Initialized
    {
        get
        {
            return m_Initialized;
        }
    }

    /// <summary>
    /// Corner tiles are hit by both loops and end with mWallHeight 2, so clearing a corner takes
    /// two SetWallAt(false) calls.
    /// </summary>
    void SetSurroundingWall()
    {
        for (int i = 0; i < m_GridSizeX; ++i)
        {
            SetWallAt(i, 0, true);
            SetWallAt(i, m_GridSizeY - 1, true);
        }

        for (int i = 0; i < m_GridSizeY; ++i)
        {
            SetWallAt(0, i, true);
            SetWallAt(m_GridSizeX - 1, i, true);
        }
    }

    /// <summary>
    /// Delegates to the HeightmapParser found in InitManager and returns 0 when none was found;
    /// aPos is only read here.
    /// </summary>
    public float GetHeightAtPos(ref Vector3 aPos)
    {
        if (m_HeightmapParser != null)
            return m_HeightmapParser.GetHeightAtPos(aPos);
        else
            return 0.0f;

    }

    /// <summary>
    /// Builds one search grid per value returned by Enum.GetValues, in that order; FindPath's
    /// (int)race index lines up with list position when MobRace values run 0, 1, 2 and so on.
    /// </summary>
    void InitPathfinding()
    {
        m_SearchGridList        = new List<StaticGrid>();
        m_JumpPointParamList    = new List<JumpPointParam>();

        StaticGrid lSearchGrid;

        MobRace[] lRaceArray = System.Enum.GetValues(typeof(MobRace)) as MobRace[];

        for (int i = 0; i < lRaceArray.Length; i++)
        {
            lSearchGrid = new StaticGrid(m_GridSizeX, m_GridSizeY, m_Grid);
            m_SearchGridList.Add( lSearchGrid );
            m_JumpPointParamList.Add( new JumpPointParam(lSearchGrid, false, false, false, HeuristicMode.MANHATTAN) );
        }
    }

    /// <summary>
    /// Both endpoints are clamped to tiles, then the race's shared JumpPointParam is reset to the
    /// new start and end before the search, so each call overwrites the state of the previous one
    /// for that race.
    /// </summary>
    public List<GridPos> FindPath(MobRace aMobRace, Vector3 aStartWorldPos, Vector3 aEndWorldPos)
    {
        Point lStartPoint   = GetTileFromPosition(aStartWorldPos);
        Point lEndPoint     = GetTileFromPosition(aEndWorldPos);

        m_JumpPointParamList[(int)aMobRace].Reset(new GridPos(lStartPoint.x, lStartPoint.y), new GridPos(lEndPoint.x, lEndPoint.y), null); 
        return JumpPointFinder.FindPath(m_JumpPointParamList[(int)aMobRace]);
    }

    /// <summary>
    /// Hides the base OnDestroy with new and calls it first, then destroys every tile, drops the
    /// references and clears Initialized.
    /// </summary>
    protected new void OnDestroy()
    {
        base.OnDestroy();

        m_JumpPointParamList = null;
        m_SearchGridList    = null;
        m_HeightmapParser   = null;

        if (m_Grid != null)
        {
            GridTile lTile;
            GridTile[,] lGridArray = m_Grid;

            int lXLength = lGridArray.GetLength(0);
            int lYLength = lGridArray.GetLength(1);

            for (int lX = 0; lX < lXLength; ++lX)
            {
                for (int lY = 0; lY < lYLength; ++lY)
                {
                    lTile = lGridArray[lX, lY];
                    lTile.Destroy();
                }
            }

            m_Grid = null;
        }

        if (m_MobToTile != null)
        {
            m_MobToTile.Clear();
            m_MobToTile = null;
        }

        m_Initialized = false;
    }

    /// <summary>
    /// Requires the mob to be registered: a null m_RegisteredGridTile throws NullReferenceException
    /// on the count decrement.
    /// </summary>
    public void UnregisterMob(Mob aMob)
    {
        GridTile lTile = aMob.m_RegisteredGridTile;

        aMob.m_RegisteredGridTile = null;

        lTile.mMobCount--;
        lTile.mCharacterList.Remove(aMob);        
    }

    /// <summary>
    /// Adds the mob to the tile under its current position without checking for an existing
    /// registration; UpdateMobTile calls it only when the mob has no tile yet.
    /// </summary>
    public void RegisterMob(Mob aMob)
    {
        GridTile lTile = GetGridTileByWorldPosition(aMob.m_Position);

        lTile.mCharacterList.Add(aMob);
        lTile.mMobCount++;

        aMob.m_RegisteredGridTile = lTile;

    }
    /// <summary>
    /// Called as a mob moves: the first call registers it, and later calls move it between lists
    /// only when the tile coordinates differ, keeping each tile's count and list in step.
    /// </summary>
    public void UpdateMobTile(Mob aMob)
    {
        GridTile lNewTile = GetGridTileByWorldPosition(aMob.m_Position);
        
        if (aMob.m_RegisteredGridTile == null)
        {
            RegisterMob(aMob);
        }

        // Right after a first registration this equals lNewTile, so the move below is skipped.
        GridTile lOldTile = aMob.m_RegisteredGridTile;


        if ((lNewTile.mX != lOldTile.mX) || (lNewTile.mY != lOldTile.mY))
        {
            lOldTile.mCharacterList.Remove(aMob);
            lOldTile.mMobCount--;
            lNewTile.mCharacterList.Add(aMob);
            lNewTile.mMobCount++;
            aMob.m_RegisteredGridTile = lNewTile;
        }
    }

    /// <summary>
    /// Divides x and z by the tile size, truncates toward zero, then clamps to the grid; with tile
    /// size 2 on a 10x10 grid, (-3, 0, 25) gives x -1.5 to -1 to 0 and z 12.5 to 12 to 9. aPosition
    /// is a copy, so the caller's vector is untouched.
    /// </summary>
    Point GetTileFromPosition(Vector3 aPosition)
    {
        aPosition.x /= m_TileSize;
        aPosition.z /= m_TileSize;

        Point lGridPos;
        lGridPos.x = (int)aPosition.x;
        lGridPos.y = (int)aPosition.z;

        lGridPos.x = (lGridPos.x < (m_GridSizeX - 1) ? lGridPos.x : (m_GridSizeX - 1));
        lGridPos.x = (lGridPos.x < 0 ? 0 : lGridPos.x);
        lGridPos.y = (lGridPos.y < (m_GridSizeY - 1) ? lGridPos.y : (m_GridSizeY - 1));
        lGridPos.y = (lGridPos.y < 0 ? 0 : lGridPos.y);

        return lGridPos;
    }

    /// <summary>
    /// Gets the valid touch position.
    /// When a user touches the screen, he tests a pos outside the grid.
    /// </summary>
    /// <returns>The valid touch position.</returns>
    /// <param name="aTouchPosition">Touch position.</param>
    public Vector3 GetValidTouchPosition(Vector3 aTouchPosition)
    {
        // Snaps the position to the centre of its clamped tile, which always lies on the grid.
        Point lGridPos = GetTileFromPosition(aTouchPosition);
        GridTile lTile = GetGridTile(lGridPos.x, lGridPos.y);

        return lTile.WorldPos; 
    }

    /// <summary>
    /// First pass creates every tile; neighbour links are wired in a second pass because they point
    /// at tiles that must already exist.
    /// </summary>
    void InitGrid()
    {
        m_Grid = new GridTile[m_GridSizeX, m_GridSizeY];

        for (int i = 0; i < m_GridSizeX; ++i)
        {
            for (int j = 0; j < m_GridSizeY; ++j)
            {
                m_Grid[i, j] = new GridTile()
                {
                    mX = i,
                    mY = j,
                    mCharacterList = new List<Mob>()
                };
            }
        }

        bool lLeftExists = false;
        bool lRightExists = false;
        bool lTopExists = false;
        bool lDownExists = false;

        GridTile lTile;

        #region Search fast
        for (int i = 0; i < m_GridSizeX; ++i)
        {
            for (int j = 0; j < m_GridSizeY; ++j)
            {
                lTile = m_Grid[i,j];
                lLeftExists = (i - 1) >= 0;
                lRightExists = (i + 1) < m_GridSizeX;
                lTopExists = (j + 1) < m_GridSizeY;
                lDownExists = (j - 1) >= 0;

                if (lLeftExists)    
                    lTile.m_Left = m_Grid[lTile.mX - 1, lTile.mY];

                if (lRightExists)                                    
                    lTile.m_Right = m_Grid[lTile.mX + 1, lTile.mY];

                if (lTopExists)
                    lTile.m_Top = m_Grid[lTile.mX, lTile.mY + 1];
                
                if (lDownExists)
                    lTile.m_Down = m_Grid[lTile.mX, lTile.mY - 1];
                
                if (lTopExists && lLeftExists)
                    lTile.m_TopLeft = m_Grid[lTile.mX - 1, lTile.mY + 1];
                
                if (lTopExists && lRightExists)
                    lTile.m_TopRight = m_Grid[lTile.mX + 1, lTile.mY + 1];
                
                if (lDownExists && lLeftExists)
                    lTile.m_DownLeft = m_Grid[lTile.mX - 1, lTile.mY - 1];
                
                if (lDownExists && lRightExists)
                    lTile.m_DownRight = m_Grid[lTile.mX + 1, lTile.mY - 1];
            }
        }
        #endregion
    }

    /// <summary>
    /// Clears every tile and marks every cell walkable in every search grid, then bumps the wall
    /// version once for the whole reset.
    /// </summary>
    void ResetGrid()
    {
        for (int i = 0; i < m_GridSizeX; ++i)
        {
            for (int j = 0; j < m_GridSizeY; ++j)
            {
                m_Grid[i, j].Reset();
                for (int k = 0; k < m_SearchGridList.Count; ++k)
                    m_SearchGridList[k].SetWalkableAt(i, j, true);
            }
        }
        m_WallVersion++;
    }

    /// <summary>
    /// Scans the (2 * aGridRadius + 1) squared tiles around the mob's registered tile, so radius 1
    /// means a 3x3 block; the mob must be registered, and Remove drops only its first occurrence.
    /// </summary>
    public List<Mob> GetSurroundingMobs(Mob aMob, int aGridRadius, bool doNotIncludeSelf = true)
    {
        List<Mob> lMobList = new List<Mob>();

        Point lGridPos = aMob.m_RegisteredGridTile.ToPoint();

        for (int i = -aGridRadius; i <= aGridRadius; ++i)
        {
            int x = lGridPos.x + i;

            if (x < 0 || x >= m_GridSizeX)
                continue;

            for (int j = -aGridRadius; j <= aGridRadius; ++j)
            {
                int y = lGridPos.y + j;

                if (y < 0 || y >= m_GridSizeY)
                    continue;

                if (m_Grid[x, y].mMobCount > 0)
                {
                    lMobList.AddRange(m_Grid[x, y].mCharacterList);
                }
            }
        }

        if(doNotIncludeSelf)
            lMobList.Remove(aMob);

        return lMobList;
    }

    /// <summary>
    /// Determine a repulsion vector to avoid crowding
    /// </summary>
    public Vector3 GetSurroundingMobsRepulsion(Mob aMob, float aRadius)
    {
        //Simple repulsion algorithm
        float lRadius = aRadius * aRadius;

        Point lGridPos = aMob.m_RegisteredGridTile.ToPoint();
        // Truncates, so a radius smaller than one tile gives 0 and only the mob's own tile is
        // scanned.
        int lRadiusInGrid = WorldToGrid(aRadius);

        Vector3 mPos = aMob.m_Position;
        Vector3 lDistance = Vector3.zero;
        int lGridX;
        int lGridY;
        int j;
        int k;
        float lTotalX = 0;
        float lTotalZ = 0;

        float lTotalXrepulsion = 0f;
        float lTotalZrepulsion = 0f;
        int lMobCountInGridTile = 0;
        // Smallest per-axis offset magnitude used in the inverse-distance terms, which caps each
        // mob's contribution per axis at 1 / 0.4 = 2.5 times its weight.
        float lRepulsionLimitForMobInference = 0.4f;


        int lMobInFrontOfMe;

        for (j = -lRadiusInGrid; j <= lRadiusInGrid; ++j)
        {
            lGridX = lGridPos.x + j;

            if (lGridX < 0 || lGridX >= m_GridSizeX)
                continue;
            
            for (k = -lRadiusInGrid; k <= lRadiusInGrid; ++k)
            {
                lGridY = lGridPos.y + k;

                if (lGridY < 0 || lGridY >= m_GridSizeY)
                    continue;

                m_TmpTile = m_Grid[lGridX, lGridY];

                if (m_TmpTile.mMobCount > 0)
                {
                    // Weight per contributing mob: the tile's list size for tiles offset on both
                    // axes, 1 for tiles on the mob's own row or column, its own tile included.
                    if (k != 0 && j != 0)
                        lMobCountInGridTile = m_TmpTile.mCharacterList.Count;
                    else
                        lMobCountInGridTile = 1;

                    // How many list entries to examine: in new mode the whole list of the mob's
                    // own tile, otherwise only the first entry of each tile.
                    if (m_UseNewRepulsion)
                    {
                        if (j == 0 && k == 0)
                            lMobInFrontOfMe = m_TmpTile.mCharacterList.Count;
                        else
                            lMobInFrontOfMe = 1;

                    }
                    else
                        lMobInFrontOfMe = 1;

                    for (int i = 0; i < lMobInFrontOfMe; ++i)
                    {
                        // The mob itself is skipped but still takes up one of the examined slots.
                        if (m_TmpTile.mCharacterList[i] == aMob)
                            continue;

                        lDistance.x = m_TmpTile.mCharacterList[i].m_Position.x - mPos.x;
                        lDistance.z = m_TmpTile.mCharacterList[i].m_Position.z - mPos.z;
                        
                        // Squared distance against the squared radius, so no square root is taken.
                        if (lDistance.sqrMagnitude <= lRadius)
                        {
                            if (!m_UseNewRepulsion)
                            {
                                // Old mode sums offsets from this mob to each neighbour; a
                                // neighbour at the same spot adds a random nudge of up to 0.05 per
                                // axis instead.
                                if (lDistance.x != 0 || lDistance.z != 0)
                                {
                                    lTotalX += lDistance.x;
                                    lTotalZ += lDistance.z;
                                }
                                else
                                {
                                    lTotalX += UnityEngine.Random.Range(-0.05f, 0.05f);
                                    lTotalZ += UnityEngine.Random.Range(-0.05f, 0.05f);
                                }
                            }
                            else
                            {
                                // Jitter of up to 0.02 is added to the x offset before it is
                                // clamped.
                                lDistance.x += UnityEngine.Random.Range(-0.02f, 0.02f);
                                lDistance.y += UnityEngine.Random.Range(-0.02f, 0.02f);

                                if (lDistance.x != 0)
                                {
                                    // Offsets closer than 0.4 are pushed out to plus or minus 0.4
                                    // keeping their sign, so a neighbour 0.1 to the right counts
                                    // as 0.4.
                                    if (lDistance.x > 0 && lDistance.x < lRepulsionLimitForMobInference)
                                        lDistance.x = lRepulsionLimitForMobInference;
                                    else if(lDistance.x < 0 && lDistance.x > -lRepulsionLimitForMobInference)
                                        lDistance.x = -lRepulsionLimitForMobInference;

                                    // Parses as (1 / offset) * weight, so nearer neighbours add
                                    // larger terms carrying the sign of the offset.
                                    lTotalXrepulsion += (1f / lDistance.x * lMobCountInGridTile);
                                }

                                if (lDistance.z != 0)
                                {
                                    if (lDistance.z > 0 && lDistance.z < lRepulsionLimitForMobInference)
                                        lDistance.z = lRepulsionLimitForMobInference;
                                    else if(lDistance.z < 0 && lDistance.z > -lRepulsionLimitForMobInference)
                                        lDistance.z = -lRepulsionLimitForMobInference;

                                    lTotalZrepulsion += (1f / lDistance.z * lMobCountInGridTile);
                                }
                            }
                        }
                    }
                }
            }
        }

        if (m_UseNewRepulsion)
        {
            // The final direction is the totals divided by their length, with length (length
            // squared / 200) ^ 0.1 times m_NewAlgoAdditionalForce; totals (2.5, 0) give 6.25 / 200
            // = 0.03125, raised to 0.1 that is about 0.707, about 0.92 after the 1.3 factor.
            float modulationFactor = Mathf.Pow((lTotalZrepulsion * lTotalZrepulsion + lTotalXrepulsion * lTotalXrepulsion) / (200.0f), 0.1f);
            float normFactor = Mathf.Sqrt(lTotalZrepulsion * lTotalZrepulsion + lTotalXrepulsion * lTotalXrepulsion);
            // Returns zero when nothing contributed, so the division by normFactor below cannot
            // divide by zero.
            if (normFactor == 0f)
                return Vector3.zero;
            return new Vector3(lTotalXrepulsion * modulationFactor / normFactor, 0, lTotalZrepulsion * modulationFactor/normFactor) * m_NewAlgoAdditionalForce;
        }
        else
            return new Vector3(lTotalX, 0, lTotalZ).normalized;
    }

    /// <summary>
    /// Same square scan around a world position with no self exclusion; with aCircleRadius, tile
    /// offsets are tested against the radius, so for radius 2 offset (2, 0) is kept and (2, 1) at
    /// about 2.24 is dropped.
    /// </summary>
    public List<Mob> GetSurroundingMobs(Vector3 aPosition, int aGridRadius, bool aCircleRadius = false)
    {
        List<Mob> lMobList = new List<Mob>();
        
        Point lGridPos = GetTileFromPosition(aPosition);
        
        for (int i = -aGridRadius; i <= aGridRadius; ++i)
        {
            for (int j = -aGridRadius; j <= aGridRadius; ++j)
            {
                int x = lGridPos.x + i;
                int y = lGridPos.y + j;
                
                if (x < 0 || x > m_GridSizeX - 1 ||
                    y < 0 || y > m_GridSizeY - 1)
                    continue;
                
                if (m_Grid[x, y].mMobCount > 0)
                {
                    if (!aCircleRadius)
                    {
                        lMobList.AddRange(m_Grid[x, y].mCharacterList);
                    }
                    else if (Mathf.Sqrt(i * i + j * j) <= aGridRadius)
                    {
                        lMobList.AddRange(m_Grid[x, y].mCharacterList);
                    }
                }
            }
        }
        
        return lMobList;
    }

    /// <summary>
    /// Gets the tiles in a square radius
    /// </summary>
    /// <returns>The tiles in radius.</returns>
    /// <param name="aPosition">world Position in</param>
    /// <param name="aRadius">Radius in world space</param>
    /// <param name="aCircle">Y value == 0 for x and z.</param>
    public List<GridTile> GetTilesInRadius(Vector3 aPosition, float aRadius, bool aCircle = false)
    {

        aPosition.y = 0;
        Point lGridPos = GetTileFromPosition(aPosition);

        return GetTilesInRadius(lGridPos.x, lGridPos.y, aRadius, aCircle);
    }

    /// <summary>
    /// Radius is in world units and rounded up to whole tiles: 3 with tile size 2 gives 2, a 5x5
    /// block before the optional circle cut. A null grid yields an empty list, and unclamped start
    /// indices throw in GetGridTile.
    /// </summary>
    public List<GridTile> GetTilesInRadius(int aPosX, int aPosY, float aRadius, bool aCircle = false)
    {
        List<GridTile> lTilesInRadius = new List<GridTile>();

        if (m_Grid == null)
        {
            return lTilesInRadius;
        }
        
        int lGridRadius = Mathf.CeilToInt(aRadius / m_TileSize);
        GridTile lTileAtPos = GetGridTile(aPosX, aPosY);

        for (int lX = -lGridRadius; lX <= lGridRadius; ++lX)
        {
            for (int lY = -lGridRadius; lY <= lGridRadius; ++lY)
            {
                int x = lTileAtPos.mX + lX;
                int y = lTileAtPos.mY + lY;
                
                if (x >= 0 && x <= m_GridSizeX - 1 && 
                    y >= 0 && y <= m_GridSizeY - 1)
                {
                    if (aCircle)
                    {
                        if (Mathf.Sqrt(lX * lX + lY * lY) <= lGridRadius)
                        {
                            lTilesInRadius.Add(m_Grid[x, y]);
                        }
                    }
                    else
                    {
                        lTilesInRadius.Add(m_Grid[x, y]);
                    }
                }
            }
        }
        
        return lTilesInRadius;
    }

    /// <summary>
    /// Gets all tiles that are in line of sigh in a radius.
    /// </summary>
    /// <returns>The tiles in radius LoS.</returns>
    /// <param name="aPosition">A position.</param>
    /// <param name="aWorldRadius">The radius in world space.</param>
    /// <param name="aCircle">Will search in a cirle area, not square.</param>
    /// <param name="aIgnoredTile">The tiles that will be ignored when detecting LoS .</param>
    public List<GridTile> GetTilesInRadiusLoS(Vector3 aPosition, float aWorldRadius, bool aCircle = false, List<GridTile> aIgnoredTile = null)
    {
        // Returns only tiles whose ray from the origin tile passes FastRayCast; tiles in
        // aIgnoredTile are left out of the result and also passed to the raycaster, with a linear
        // Contains search per tile.
        List<GridTile> lTilesInRadius = new List<GridTile>();

        if (m_Grid == null)
        {
            return lTilesInRadius;
        }
        
        // Radius rounds up to whole tiles as in GetTilesInRadius, but the origin comes from the
        // clamped world position.
        int lGridRadius = Mathf.CeilToInt(aWorldRadius / m_TileSize);
        GridTile lTileAtPos = GetGridTileByWorldPosition(aPosition);

		int lTargetTileX;
		int lTargetTileY;

        for (int lX = -lGridRadius; lX <= lGridRadius; ++lX)
        {
            for (int lY = -lGridRadius; lY <= lGridRadius; ++lY)
            {
				lTargetTileX = lTileAtPos.mX + lX;
				lTargetTileY = lTileAtPos.mY + lY;

				if (lTargetTileX >= 0 && lTargetTileX <= (m_GridSizeX - 1) &&
					lTargetTileY >= 0 && lTargetTileY <= (m_GridSizeY - 1))
                {
                    if (aCircle)
                    {
                        float lDistance = Mathf.Sqrt(lX * lX + lY * lY);

                        if (lDistance  <= lGridRadius)
                        {
                            if(aIgnoredTile != null && aIgnoredTile.Contains(m_Grid[lTargetTileX, lTargetTileY]))
                                continue;

                            bool lIsInLineOfSight = LoS(lTileAtPos.mX, lTileAtPos.mY,  m_Grid[lTargetTileX, lTargetTileY].mX, m_Grid[lTargetTileX, lTargetTileY].mY, aIgnoredTile);

                            if (lIsInLineOfSight)
                                lTilesInRadius.Add(m_Grid[lTargetTileX, lTargetTileY]);
                        }
                    }
                    else
                    {
                        if(aIgnoredTile != null && aIgnoredTile.Contains(m_Grid[lTargetTileX, lTargetTileY]))
                            continue;


                        if(LoS(lTileAtPos.mX, lTileAtPos.mY,  m_Grid[lTargetTileX, lTargetTileY].mX, m_Grid[lTargetTileX, lTargetTileY].mY, aIgnoredTile))
                            lTilesInRadius.Add(m_Grid[lTargetTileX, lTargetTileY]);
                    }
                }
            }
        }
        
        return lTilesInRadius;
    }

    public int WorldToGrid(float aDistance)
    {
        // Truncates toward zero: 5.9 with tile size 2 gives 2.
        return (int)(aDistance / m_TileSize);
    }

    public float GridToWorld(int aRange)
    {
        return m_TileSize * aRange;
    }

    public GridTile GetGridTile(int aX, int aY)
    {
        // No clamping here, unlike the world-position lookups; indices outside the grid throw.
        return m_Grid[aX, aY];
    }

    /// <summary>
    /// Determines if tere is a line of sight beween a start pos and an end pos
    /// </summary>
    /// <param name="aStartPos">Start position.</param>
    /// <param name="aEndPos">End position.</param>
    /// <param name="aIgnoreTile">tiles that will be ignored when determining a line of sight</param>
    public bool LoS(Vector3 aStartPos, Vector3 aEndPos, List<GridTile> aIgnoreTile = null)
    {
        // Both world positions are clamped to tiles before the grid ray test.
        Point lStartGridPos = GetTileFromPosition(aStartPos);
        Point lEndGridPos = GetTileFromPosition(aEndPos);

        return LoS(lStartGridPos.x, lStartGridPos.y, lEndGridPos.x, lEndGridPos.y, aIgnoreTile);
    }

    /// <summary>
    /// Determines if tere is a line of sight beween a start pos and an end pos
    /// </summary>
    /// <param name="aStartPos">Start position.</param>
    /// <param name="aEndPos">End position.</param>
    /// <param name="aIgnoreTile">tiles that will be ignored when determining a line of sight</param>
    public bool LoS(int aStartX, int aStartY, int aEndX, int aEndY, List<GridTile> aIgnoreTile = null)
    {
        // The whole grid and the ignore list go to the raycaster, which decides what blocks the
        // ray.
        return m_RayCaster.FastRayCast(m_Grid, aStartX, aStartY, aEndX, aEndY, aIgnoreTile);
    }

    /// <summary>
    /// Gets all the tiles between from and to.
    /// </summary>
    /// <returns>The tile position from to.</returns>
    /// <param name="aFrom">From.</param>
    /// <param name="aTo">To.</param>
    /// <param name="aAllowDiagonals">If set to <c>true</c> lines can be done by crossing diagonals. if not, the path will instead run edges
    /// 
    ///     Example: path from (0, 0) to (2, 2)
    ///     
    ///         .   .   █
    ///         .   █   .
    ///         █   .   .
    ///                    
    ///         0   1   2
    ///         
    ///         false: This line won't have any intermediary position.
    ///     
    ///         .   .   X
    ///         .   X   .
    ///         X   .   .
    ///                    
    ///         0   1   2
    ///         
    ///         true: This line will have one point at (1,1).
    ///     
    /// 
    /// </param>
    public List<GridTile> GetTilePosFromTo(Vector3 aFrom, Vector3 aTo, bool aAllowDiagonals = true)
    {
        // Both endpoints are clamped to tiles; the raycaster returns grid points, which are mapped
        // back to their tile objects in the same order.
        GridTile lTileStart = GetGridTileByWorldPosition(aFrom);
        GridTile lTileEnd = GetGridTileByWorldPosition(aTo);

        List<Point> lTmpList = m_RayCaster.BresenhamLine(lTileStart.mX, lTileStart.mY, lTileEnd.mX, lTileEnd.mY, aAllowDiagonals);

        List<GridTile> lTileList = new List<GridTile>();

        for (int i = 0; i < lTmpList.Count; i++)
            lTileList.Add(m_Grid[lTmpList[i].x, lTmpList[i].y]);

        return lTileList;
    }

    /// <summary>
    /// Gets the tile  by object bounds.
    /// Used to determine walls in the map.
    /// </summary>
    /// <returns>The tile by object bounds.</returns>
    /// <param name="aGo">A go.</param>
    public List<GridTile> GetTileByObjectBounds(GameObject aGo)
    {
        if (m_Grid != null && aGo != null)
        {
            // Collider bounds are preferred and renderer bounds used when no collider exists; the
            // tiles under the bounds' min and max corners on XZ, both clamped, span the returned
            // rectangle.
            Bounds lBounds = aGo.GetComponent<Collider>() == null ? aGo.GetComponent<Renderer>().bounds : aGo.GetComponent<Collider>().bounds;

            GridTile lTileMin = GetGridTileByWorldPosition(lBounds.min);
            GridTile lTileMax = GetGridTileByWorldPosition(lBounds.max);

            List<GridTile> lTileList = new List<GridTile>();

            for (int lX = lTileMin.mX; lX <= lTileMax.mX; ++lX)
            {
                for (int lY = lTileMin.mY; lY <= lTileMax.mY; ++lY)
                {
                    lTileList.Add(m_Grid[lX, lY]);
                }
            }

            return lTileList;
        }

        // Null, not an empty list, when the grid is missing or aGo is null.
        return null;
    }

    /// <summary>
    /// Gets the area tiles.
    /// </summary>
    /// <returns>All the tiles in a be in an area.</returns>
    /// <param name="aVertexList">Area. Can be non convex</param>
    public List<GridTile> GetTileByArea(List<GameObject> aVertexList)
    {
        // Vertices are the objects' transform positions in list order, so the list order defines
        // the polygon edges.
        List<Vector3> lVector3 = new List<Vector3>(aVertexList.Count);

        for(int i = 0; i < aVertexList.Count; i++)
            lVector3.Add(aVertexList[i].transform.position);

        return GetTileByArea(lVector3);
    }

    /// <summary>
    /// Gets the area tiles.
    /// </summary>
    /// <returns>All the tiles in a be in an area.</returns>
    /// <param name="aVertexList">Area. Can be non convex</param>
    public List<GridTile> GetTileByArea(List<Vector3> aVertexList)
    {
        PointInPolygon lPolygonEvaluator = new PointInPolygon();
        // Precompute must run on the vertex list before IsPointInPolygon is called on the same
        // evaluator.
        lPolygonEvaluator.Precompute(aVertexList);

        // Bounding box of the vertices on XZ, used to limit which tiles are tested.
        Vector3 min = new Vector3(99999, 0, 99999);
        Vector3 max = new Vector3(0, 0, 0);

        for (int i = 0; i < aVertexList.Count; ++i)
        {
            Vector3 v = aVertexList[i];

            if (v.x < min.x)
                min.x = v.x;

            if (v.z < min.z)
                min.z = v.z;

            if (v.x > max.x)
                max.x = v.x;

            if (v.z > max.z)
                max.z = v.z;
        }

        GridTile lTileMin = GetGridTileByWorldPosition(min);
        GridTile lTileMax = GetGridTileByWorldPosition(max);

        List<GridTile> lTileList = new List<GridTile>();
        GridTile lTile;

        for (int lX = lTileMin.mX; lX <= lTileMax.mX; ++lX)
        {
            for (int lY = lTileMin.mY; lY <= lTileMax.mY; ++lY)
            {

                lTile = GetGridTile(lX, lY);

                // Each candidate tile counts as inside when its centre lies in the polygon, so a
                // tile only partly covered may be included or not depending on its centre.
                if (lPolygonEvaluator.IsPointInPolygon(lTile.WorldPos.x, lTile.WorldPos.z))
                {
                    lTileList.Add(lTile);
                }
            }
        }

        return lTileList;
    }

    /// <summary>
    /// Gets the square area in grid with the object bounds
    /// </summary>
    /// <returns>The grid by object.</returns>
    /// <param name="aGo">A go.</param>
	public GridRect GetGridRectByObject(GameObject aGo)
	{
		// Stays at GridRect's default values when the grid or the object is missing; otherwise
		// uses renderer bounds only, clamped to the grid.
		GridRect lRect = new GridRect();

		if(m_Grid != null)
        {
            if(aGo != null)
            {
			    GridTile lMin = GetGridTileByWorldPosition(aGo.GetComponent<Renderer>().bounds.min);
			    GridTile lMax = GetGridTileByWorldPosition(aGo.GetComponent<Renderer>().bounds.max);

			    lRect.minX = lMin.mX;
			    lRect.maxX = lMax.mX;
			    lRect.minY = lMin.mY;
			    lRect.maxY = lMax.mY;
            }
		}

		return lRect;
	}

    /// <summary>
    /// Walls stack: from height 0, true gives 1 and flips the tile to wall, true again gives 2 with
    /// no flip, false gives 1 and it stays a wall, and a second false reaches 0 and frees it. Extra
    /// false calls are clamped back to 0.
    /// </summary>
    public void SetWallAt(int aX, int aY, bool aWall)
    {
        GridTile lTile = GetGridTile(aX, aY);

        bool lWallState = lTile.mWall;

        if (aWall)
        {
            lTile.mWallHeight++;
            lTile.mWall = true;
        }
        else
        {
            lTile.mWallHeight--;
            if (lTile.mWallHeight <= 0)
            {
                lTile.mWall = false;
                lTile.mWallHeight = 0;
            }
        }


        //If there was a change in the wall situation, update walkable grid for pathfinding.
        if (lWallState == !lTile.mWall)//If true, mWall is true. If true, lWallState is false.
        {
			m_WallVersion++;

			// A flip to wall only happens with aWall true and a flip to walkable only with aWall
			// false, so !aWall is the new walkability.
			for (int i = 0; i < m_SearchGridList.Count; ++i)
					m_SearchGridList[i].SetWalkableAt(aX, aY, !aWall);
        }
    }

    /// <summary>
    /// Static setters tagged with CheatAttribute that write into the singleton instance, so they
    /// need GridManager.Instance to exist.
    /// </summary>
    [CheatAttribute("GridManager", "UseNewRepulsionAlgo", false)]
    public static void UseNewRepulsionAlgo(bool aUseNew)
    {
        GridManager.Instance.m_UseNewRepulsion = aUseNew;
    }

    [CheatAttribute("GridManager", "UseSmoother", false)]
    public static void UseSmoother(float aUseSmooth)
    {
        GridManager.Instance.m_NewSmoothPositionFactor = aUseSmooth;
    }

    /// <summary>
    /// Starts false but InitManager sets it to true, so the new repulsion mode is the default after
    /// initialization.
    /// </summary>
    bool m_UseNewRepulsion = false;

    public float m_NewSmoothPositionFactor = 10.0f;
    /// <summary>
    /// Multiplies the final new-mode repulsion vector, as in the 0.707 to 0.92 example above.
    /// </summary>
    public float m_NewAlgoAdditionalForce = 1.3f;
}

/// <summary>
/// Pairs a pathfinding node with tiles around it and can mark them in the scene.
/// </summary>
public class ProcessedNode
{
    public GridPos m_NodePos;
    public List<GridTile> m_SurroundingTiles;

    public ProcessedNode()
    {
         
    }

    /// <summary>
    /// Spawns a primitive at each tile centre, a cube on the node's own tile and a capsule
    /// elsewhere; the created objects are not tracked, and a null tile list throws on the Count
    /// check.
    /// </summary>
    public void ToTrace()
    {
        if (m_SurroundingTiles.Count == 0)
        {
            return;
        }
        Vector3 lPos;
        GameObject lGO;

        for (int i = 0; i < m_SurroundingTiles.Count; ++i)
        {
            lPos = GridManager.Instance.GetWorldPositionByGridPos(m_SurroundingTiles[i].mX, m_SurroundingTiles[i].mY);
            if (m_NodePos.x == m_SurroundingTiles[i].mX && m_NodePos.y == m_SurroundingTiles[i].mY)
                lGO = GameObject.CreatePrimitive(PrimitiveType.Cube);
            else
                lGO = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            lGO.transform.position = lPos;
        }
    }
}
