/*
 * Holds a brick's id and starting board coordinate, built directly or from JSON, where the start
 * cell is a flat index that the LegoBoardInfo singleton maps to a coordinate; ToJson maps it back.
 * Equals and == both compare id and position by value.
 */
using UnityEngine;

public class BrickData
{
    public string brickId;
    public IntVector2 startPos;

    public BrickData( string id, IntVector2 pos ) {
        this.brickId = id;
        this.startPos = pos;
    }
    public BrickData( LitJson.JsonData data ) {
        this.brickId = LitJson.ExJsonData.GetField( data, BrickData.ID_KEY ).ToString();
        // The stored cell index is cast to int and converted to a coordinate, so the board
        // singleton must be ready before parsing.
        this.startPos = Singleton<LegoBoardInfo>.GetInstance.inst.GetMatchingCoord( (int)LitJson.ExJsonData.GetField( data, BrickData.ID_INDEX ) );
    }

    static readonly string ID_KEY       = "base_brick";
    static readonly string ID_INDEX     = "start_cell";
    // Override func.
    public override bool Equals( object obj ) {
        if ( obj == null ) { return false; }
        var item = obj as BrickData;
        // Casting to object compares references and avoids calling the overloaded == here.
        if ( (object)item == null ) { return false; }

        return this.brickId == item.brickId && this.startPos == item.startPos;
    }

    public override string ToString() {
        return string.Format( "[ID: {0}, Pos: {1}]", this.brickId, this.startPos.ToString() );
    }

    public LitJson.JsonData ToJson() {
        var json = new LitJson.JsonData();
        // int.Parse throws unless the id is numeric text.
        json[ ID_KEY ]      =  int.Parse( this.brickId );
        json[ ID_INDEX ]    = Singleton<LegoBoardInfo>.GetInstance.inst.GetMatchingIndex( this.startPos );
        return json;
    }

    public static bool operator == ( BrickData lhs, BrickData rhs ) {
        if ( object.ReferenceEquals( lhs, rhs ) ) { return true; }
        // Object casts keep these null checks from re-entering this operator.
        if ( ( (object)lhs == null ) || ( (object)rhs == null ) ) { return false; }
        return lhs.brickId == rhs.brickId && lhs.startPos == rhs.startPos;
    }
    public static bool operator != ( BrickData lhs, BrickData rhs ) {
        return !( lhs == rhs );
    }
}
