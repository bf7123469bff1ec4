/*
 * Converts between the unit list used on the board and the XML stored for a saved setup. Each unit
 * becomes a cell element keyed by its square, and reading back uses only rank and cellno.
 */
using System.Collections.Generic;
using System.Xml.Linq;

public class BoardXMLConverter {
    #region to XML
    
    public static XElement ConvertToXML(List<UnitInfoObject> unitInfoList) {
        
        XElement xElement = new XElement("root");
        
        for(int i=0;i<unitInfoList.Count;i++) {
            xElement.Add(CreateCell(unitInfoList[i].rank, StrategoUtil.GetSquare(unitInfoList[i].x,unitInfoList[i].y)));
        }
        
        return xElement;
    }
    
    /// <summary>
    /// cellno is one-based and index counts down from 39: rank 3 on square 0 gives rank 3, both
    /// powers 4, index 39 and cellno 1.
    /// </summary>
    private static XElement CreateCell(int rank, int cell) {
        return new XElement("cell", 
            new XAttribute("rank", GetString(rank)),
            new XAttribute("PieceDefencePower", GetString(rank + 1)),
            new XAttribute("PieceAttackPower", GetString(rank + 1)),
            new XAttribute("index", GetString(39 - cell)),
            new XAttribute("cellno", GetString(cell + 1)));
    }
    
    private static string GetString(int value) {
        return string.Empty + value;
    }
    
    #endregion

    #region to List
    
    /// <summary>
    /// Units read back get sequential unitIds from 1, and all are set to player 1 with that
    /// player's color.
    /// </summary>
    public static List<UnitInfoObject> ConvertToList(XElement xElement) {
        
        int n = 0;
        List<UnitInfoObject> unitInfoList = new List<UnitInfoObject>();

        foreach(XElement itt in xElement.Elements()) {
            n++;
            UnitInfoObject unitInfoObject = new UnitInfoObject();
            unitInfoObject.rank = int.Parse(itt.Attribute("rank").Value);
            unitInfoObject.x = StrategoUtil.GetXFromSquare(int.Parse(itt.Attribute("cellno").Value) - 1);
            unitInfoObject.y = StrategoUtil.GetYFromSquare(int.Parse(itt.Attribute("cellno").Value) - 1);
            unitInfoObject.unitId = n;
            unitInfoObject.color = StrategoUtil.GetColorString(1);
            unitInfoObject.playerId = 1;
            unitInfoList.Add(unitInfoObject);
        }
        
        return unitInfoList;
    }
    #endregion
}
