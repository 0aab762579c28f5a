/*
 * Starts loading every XML_Hader table under a root that is marked UsingPredownload, then waits
 * frame by frame for each one to finish and reports COMPLETE or FAILED to the callback once at the
 * end. It yields between frames, so a caller drives it with StartCoroutine; BEGIN is never
 * reported.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loads the XML tables that are marked UsingPredownload under one root and reports how it ended.
/// </summary>
public class iPreDownloading {

    public enum PreDownloadState {
        BEGIN,
        COMPLETE,
        FAILED,
    }

    public delegate void fpResultDownloadTable(PreDownloadState state);

    public static IEnumerator PreDownloadXML(GameObject root, fpResultDownloadTable fpResult, bool includeInactive) {
        List<XML_Hader> tables = new List<XML_Hader>();

        foreach (XML_Hader table in root.GetComponentsInChildren<XML_Hader>(includeInactive)) {
            if (table.UsingPredownload == false) {
                continue;
            }
            // All loads start before any waiting, so the tables download side by side.
            table.LoadTable();
            tables.Add(table);
        }

        PreDownloadState result = PreDownloadState.COMPLETE;
        foreach (XML_Hader table in tables) {
            // A failure ends the wait on that table, but the remaining tables are still waited
            // for; a destroyed table compares equal to null and is passed over.
            while (table != null && table.DownloadState != XML_Hader.DWONLOAD_STATE.COMPLETE) {
                if (table.DownloadState == XML_Hader.DWONLOAD_STATE.FAILED ||
                    table.DownloadState == XML_Hader.DWONLOAD_STATE.ERROR) {
                    Debug.LogError("Failed PreDownloadXML:" + table.name);
                    result = PreDownloadState.FAILED;
                    break;
                }
                yield return null;
            }
        }

        if (fpResult != null) {
            fpResult(result);
        }
    }
}
