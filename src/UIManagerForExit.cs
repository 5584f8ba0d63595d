/*
 * Keeps a static stack of open views so a back or exit action can close the topmost one. PushUI
 * appends without checking for duplicates. PopUI removes the latest matching entry. PopCurrentUI
 * closes the top entry: a UIBase view is closed through closeui, and any other object is removed
 * and destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIManagerForExit {

    public static List<GameObject> listAllView = new List<GameObject>();

    public static bool PushUI(GameObject obj) {
        listAllView.Add(obj);
        return true;
    }

    public static bool PopUI(GameObject obj) {
        // Searching from the top means that with duplicates only the newest occurrence is removed.
        // It returns false if obj isn't present.
        for(int i = listAllView.Count - 1; i >= 0; i--) {
            if(listAllView[i].Equals(obj)) {
                listAllView.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    public static bool PopCurrentUI() {
        if(listAllView.Count > 0) {
            int tempIndex = listAllView.Count - 1;
            GameObject obj = listAllView[listAllView.Count - 1];
            // A null top entry, which includes a destroyed object, stays in the list and the
            // method returns false.
            if(obj != null) {
                UIBase ui = obj.GetComponent<UIBase>();
                if(ui != null) {
                    ui.closeui();
                } else {
                    listAllView.RemoveAt(tempIndex);
                    GameObject.Destroy(obj);
                }
                return true;
            }
        }
        return false;
    }
}
