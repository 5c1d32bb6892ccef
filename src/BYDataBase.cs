/*
 * ScriptableObject base for data tables, with an empty, overridable CSV import hook.
 */
using UnityEngine;

public class BYDataBase : ScriptableObject
{
    public virtual void CreateBinaryFile(TextAsset csvFile_)
    {

    }
}
