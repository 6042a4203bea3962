/*
 * Lists the shop equipment as rows sorted by coin cost and rebuilds the list each time the window
 * activates. OnEnable reassigns each existing row's Equipment, so the rows refresh without being
 * recreated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EquipmentMenuController : MenuController
{
    public MenuEquipmentRowController equipmentRowPrefab;
    public VerticalLayoutGroup rowsContainer;
    List<GameObject> rows = new List<GameObject>();

    public void Continue()
    {
        Dir.mm.ShowShopRootMenu();
    }

    void Update()
    {
        if (currentOperation == ElriNex.WindowController.WindowOperation.deactivating)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Continue();
        }
    }

    public override void ActivateWindow()
    {
        SetMenu();
        base.ActivateWindow();
    }

    /// <summary>
    /// Walks the container's children and skips any child that has no row component or no
    /// equipment.
    /// </summary>
    private void OnEnable()
    {
        var childCount = rowsContainer.transform.childCount;
        for (int i = 0; i < childCount; ++i)
        {
            var child = rowsContainer.transform.GetChild(i).gameObject;
            var row = child.GetComponent<MenuEquipmentRowController>();
            if (row != null && row.Equipment != null)
            {
                row.Equipment = row.Equipment;
            }
        }
    }

    private void SetMenu()
    {
        // Sorts ascending by subtracting costs, so an item costing 100 comes before one costing
        // 250. The shared shop list itself is reordered.
        Dir.gm.shopEquipment.Sort((JavelinEquipment x, JavelinEquipment y) => { return x.costCoins - y.costCoins; });
        // Rows from the previous activation are destroyed first, so rows do not pile up.
        for (int i = 0; i < rows.Count; ++i)
            Destroy(rows[i]);
        rows.Clear();
        for (int i = 0; i < Dir.gm.shopEquipment.Count; ++i)
        {
            var row = Instantiate(equipmentRowPrefab);
            // The template is hidden at the end of this method, so copies made after the first
            // call start inactive and must be switched on.
            row.gameObject.SetActive(true);
            row.Equipment = Dir.gm.shopEquipment[i];
            row.transform.SetParent(rowsContainer.transform);
            rows.Add(row.gameObject);
        }
        equipmentRowPrefab.gameObject.SetActive(false);
        rowsContainer.gameObject.SetActive(true);
    }
}
