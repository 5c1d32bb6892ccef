/*
 * Declares the row types and ScriptableObject tables that the promotion controllers load from
 * Resources; each table asset holds one serialized list of rows.
 */
using System.Collections.Generic;
using UnityEngine;

public class BYDataTable<T> : BYDataBase
{
    /// <summary>
    /// Controllers look rows up by their id field, not list position, and expect ids to run from 1
    /// to records.Count.
    /// </summary>
    [SerializeField]
    public List<T> records = new List<T>();
}

[System.Serializable]
public class ConfigVideo : BYDataTable<ConfigVideoData> { }

[System.Serializable]
public class ConfigVideoData
{
    public int      id;                                         // ID
    public string   videoUrl;                                   // Video Location
    public string   promotionText;                              // Promotion Text
    public string   gnameText;                                  // Game Name
    public string   storeUrl;                                   // Url Store
    public string   iosUrl;                                     // Url IOS
}

[System.Serializable]
public class ConfigVideo120x52 : BYDataTable<ConfigVideo120x52Data> { }

[System.Serializable]
public class ConfigVideo120x52Data
{
    /// <summary>
    /// Row id, drawn or stepped through in the range 1 to records.Count by IGPControl120x52.
    /// </summary>
    public int id;
    public string videoUrl;
    public string gnameText;
    /// <summary>
    /// Player count, shown with group separators in the banner.
    /// </summary>
    public int numberPeople;
    public string storeUrl;
    public string iosUrl;
    public string imageUrl;

}
[System.Serializable]
public class ConfigVideoIOS120x52 : BYDataTable<ConfigVideoIOS120x52Data> { }

[System.Serializable]
public class ConfigVideoIOS120x52Data
{
    public int id;
    public string videoUrl;
    public string gnameText;
    public int numberPeople;
    public string storeUrl;
    public string iosUrl;
    public string imageUrl;

}
