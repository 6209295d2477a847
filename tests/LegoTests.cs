/*
 * Tests hex-grid stepping, the mapping between board coordinates, grid indices and matching cell
 * numbers, how a brick table entry becomes directions, cells and stats, and placing and removing
 * bricks on a board opened for a hero. Board tests build LegoBoard from GameObjects, fill its
 * private fields by reflection and hand it a hero built without a constructor, with only evolution
 * and promote set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TELRIVIO;
using UnityEngine;
using Xunit;
using D = HexaDirection.HexaDirectionEnum;

// Brick board coordinates and placement (HexaDirection, LegoBoardInfoInst, LegoBaseInfo, BrickData, LegoBoard).
public class LegoTests : EngineTest
{
    static IntVector2 V(string s) { var p = s.Split(','); return new IntVector2(int.Parse(p[0]), int.Parse(p[1])); }

    [Theory]
    [InlineData("2,0", "right_up", "3,1")]              // even row: right diagonals move x
    [InlineData("2,0", "right_up,right_up", "3,2")]     // odd row: left diagonals move x
    [InlineData("0,0", "left_up,left_up", "-1,2")]
    [InlineData("0,0", "right_down,left", "0,-1")]      // row -1 is odd
    [InlineData("1,-2", "left_down,right", "2,-3")]     // row -2 is even
    public void Hex_steps_depend_on_the_parity_of_the_row_reached(string origin, string path, string expected)
    {
        // Direction names become enum values in order; each step takes the parity of the row it
        // starts from, e.g. from (0,0) right_down on even row 0 moves x to (1,-1), then left gives
        // (0,-1).
        var dirs = path.Split(',').Select(d => (D)System.Enum.Parse(typeof(D), d)).ToList();
        Assert.Equal(V(expected), HexaDirection.GetCoord(V(origin), dirs));
    }

    static LegoBoardInfoInst Board7x5()
    {
        var rows = new List<List<int>>();
        // Row y of the grid holds matching indices y × 7 to y × 7 + 6, so grid index (3,2) is 2 ×
        // 7 + 3 = 17.
        for (int y = 0; y < 5; y++) rows.Add(Enumerable.Range(y * 7, 7).ToList());
        return new LegoBoardInfoInst { BoardWidth = 7, BoardHeight = 5, MatchingCoordinates = rows };
    }

    /// <summary>
    /// Coordinates are centred: x index = x + 3 and y index = 2 − y, so (1,1) maps to (4,1) and
    /// (4,0) to (7,2), which lies beyond column 6 and has no matching index.
    /// </summary>
    [Theory]
    [InlineData("0,0", "3,2", 17)]      // the centre of the board
    [InlineData("1,1", "4,1", 11)]      // up is a lower row index
    [InlineData("4,0", "7,2", -1)]      // off the board
    public void Board_coordinates_map_to_indices_and_back(string coord, string index, int matching)
    {
        var board = Board7x5();
        var i = board.CoordToIndex(V(coord));
        Assert.Equal(V(index), i);
        Assert.Equal(V(coord), board.IndexToCoord(i.x, i.y));
        Assert.Equal(matching, board.GetMatchingIndex(V(coord)));
        if (matching >= 0) Assert.Equal(V(coord), board.GetMatchingCoord(matching));
    }

    [Fact]
    public void Unknown_matching_index_gives_the_centre()
    {
        // 99 is in no row of the 7x5 grid, so the lookup falls back to coordinate (0,0).
        Assert.Equal(IntVector2.zero, Board7x5().GetMatchingCoord(99));
    }

    [Fact]
    public void Brick_cells_follow_its_directions_from_the_origin()
    {
        // Brick codes 1, 0 and 5 turn into right, right_up and left_up.
        var t = Table<LegoBaseInfo>("{'7':{'SpriteName':'s','LegoBricks':[1,0,5],'LegoStatus':{'Attack':5},'Name':'n','Description':'d','Icon':'i'}}");
        var brick = t.GetBrickInst("7");
        Assert.Equal(new[] { D.right, D.right_up, D.left_up }, brick.Dirs);
        // (0,0) right to (1,0); right_up from even row 0 moves x to (2,1); left_up from odd row 1
        // also moves x, to (1,2).
        Assert.Equal(new[] { V("0,0"), V("1,0"), V("2,1"), V("1,2") }, brick.Cells);
        Assert.Equal(5f, t.GetBrickStat("7").Attack);
    }

    // ---- the shipped 5x5 board: rows y = 2..-2; (+-2,2) and (+-2,-2) invalid, (2,0) needs evolution 3,
    // (1,-1) needs promote 2 ----

    [Fact]
    public void Brick_position_is_saved_as_its_matching_cell_index()
    {
        // Coordinate (1,1) is written as matching cell 8, not as x and y.
        var json = new BrickData("10106101", V("1,1")).ToJson();
        Assert.Equal(10106101, (int)json["base_brick"]);
        Assert.Equal(8, (int)json["start_cell"]);
    }

    LegoBoard OpenBoard(int evolution, int promote)
    {
        EngineHost.RegisterPrefab("rules lego cell", () => { var c = new GameObject("cell"); c.AddComponent<LegoCell>(); return c; });
        var board = new GameObject("board").AddComponent<LegoBoard>();
        Set(board, "cellRoot", new GameObject("cells").transform);
        Set(board, "baseCell", EngineHost.FindPrefab("rules lego cell"));
        // GetUninitializedObject runs no constructor or field initializer, so only the two fields
        // set below carry values.
        var hero = (CommonHeroInfo)RuntimeHelpers.GetUninitializedObject(typeof(CommonHeroInfo));
        Set(hero, "evolution", evolution);
        Set(hero, "promote", promote);
        board.OpenLegoBaord(hero);
        return board;
    }

    static LegoBrick Brick(params D[] dirs)
    {
        var brick = new GameObject("brick").AddComponent<LegoBrick>();
        brick.brickInst = new LegoBrickInst { Id = "10106101" };
        brick.dirs = dirs.ToList();
        return brick;
    }

    [Theory]
    [InlineData("0,0", 1, 0, true)]
    [InlineData("1,0", 1, 0, false)]     // (2,0) locked below evolution 3
    [InlineData("1,2", 1, 0, false)]     // (2,2) is not a cell
    [InlineData("2,1", 1, 0, false)]     // (3,1) is off the board
    public void Brick_fits_only_on_free_unlocked_cells(string at, int evolution, int promote, bool fits)
    {
        var board = OpenBoard(evolution, promote);
        Assert.Equal(fits, board.SetOnBoard(V(at), Brick(D.right)));
        // modified turns true only when the placement succeeds.
        Assert.Equal(fits, board.modified);
    }

    [Fact]
    public void Bricks_do_not_overlap_and_come_off_only_from_where_they_were_put()
    {
        var board = OpenBoard(1, 0);
        var a = Brick(D.right);
        var b = Brick(D.right);
        Assert.True(board.SetOnBoard(V("0,0"), a));
        // b with a right step from (-1,0) would need (0,0), which a already holds.
        Assert.False(board.SetOnBoard(V("-1,0"), b));      // would cover (0,0)
        Assert.True(board.SetOnBoard(V("-1,0"), Brick()));  // a single cell beside it fits
        // (1,0) is covered by a, but removal needs the cell a was placed from.
        Assert.False(board.SetOffBoard(V("1,0"), a));
        Assert.True(board.SetOffBoard(V("0,0"), a));
        // After a comes off, b fits at (0,1) covering (1,1), and a goes back at (0,0).
        Assert.True(board.SetOnBoard(V("0,1"), b) && board.SetOnBoard(V("0,0"), a));
        // Changing the view clears modified even after successful placements.
        board.OnChangeView();
        Assert.False(board.modified);
    }
}
