/*
 * An entry of the shop's list. ShopMenu shows the entries that ShouldShow, one below the other,
 * each taking GetHeight of the list.
 */
using UnityEngine;

public interface JewelryMenuEntry {
    bool ShouldShow();
    float GetHeight();
    GameObject gameObject { get; }
}
