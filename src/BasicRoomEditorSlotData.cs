/*
 * Save slot that passes the save system's fill and apply steps to the level manager singleton, and
 * its before-save and after-load hooks to the stored level data. Each step is skipped when its
 * target is null.
 */
using System;
using DefaultNamespace.General;
using CYVATRAMultiplatform.Scripts.SaveSystem;
using UnityEngine;

[Serializable]
public class BasicRoomEditorSlotData : SaveSlotData
{
    public LevelManager.LevelManagerSaveData levelManagerSaveData;

    public override void ApplyDatas()
    {
        LevelManager.singleton?.ApplyLoadedData();
    }

    public override void FillDatas()
    {
        LevelManager.singleton?.FillDataToSave();
    }

    public override void OnAfterLoad()
    {
        levelManagerSaveData?.OnAfterLoad();
    }

    public override void OnBeforeSave()
    {
        levelManagerSaveData?.OnBeforeSave();
    }
}
