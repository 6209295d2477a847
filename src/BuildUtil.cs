/*
 * Static helpers that read a named command-line argument and turn an absolute project path into an
 * Assets-relative one.
 */
using UnityEngine;
using System;


public class BuildUtil
{
    public static string GetParam(string name, string def = "")
    {
        string[] args = System.Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            // Returns the value after the first exact match; a name given as the last argument has
            // no value and falls through to def.
            if (args[i] == name && args.Length > i + 1)
            {
                return args[i + 1];
            }
        }
        return def;
    }

    public static string ToRelative(string path)
    {
        // Expects path to start with Application.dataPath, e.g. ".../Proj/Assets" and
        // ".../Proj/Assets/Ui/a.png" give "Assets/Ui/a.png".
        return string.Format("Assets{0}", path.Substring(Application.dataPath.Length));
    }

}
