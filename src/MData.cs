using System.Collections.Generic;

// A row of a client data table: the option id it belongs to and its bundle's resource name.
public class MData
{
    public long ID;
    public string resource;

    // One row a line of the table (CSV with an ID and a resource column), of the category's class.
    public static List<MData> LoadData(string table, OPTION_CATEGORY category)
    {
        var list = new List<MData>();
        if (string.IsNullOrEmpty(table)) return list;
        foreach (var row in CSVReader.ReadCSV(table))
        {
            MData data = Create(category);
            data.ID = long.Parse(row["ID"].ToString());
            data.resource = row["resource"].ToString();
            list.Add(data);
        }
        return list;
    }

    static MData Create(OPTION_CATEGORY category)
    {
        switch (category)
        {
            case OPTION_CATEGORY.Map: return new MMapData();
            case OPTION_CATEGORY.EgoVehicle: return new MEgoVehicleData();
            case OPTION_CATEGORY.SurroundVehicle: return new MSurroundVehicleData();
            case OPTION_CATEGORY.Pedestrian: return new MPedestrianData();
            case OPTION_CATEGORY.Obstacle: return new MObstacleData();
            case OPTION_CATEGORY.MovingObject: return new MMovingObjectData();
            case OPTION_CATEGORY.Function: return new MFunctionData();
            default: return new MData();
        }
    }
}

public class MMapData : MData { }
public class MEgoVehicleData : MData { }
public class MSurroundVehicleData : MData { }
public class MPedestrianData : MData { }
public class MObstacleData : MData { }
public class MMovingObjectData : MData { }
public class MFunctionData : MData { }
