/*
 * Returns the first object of type T among all loaded ones, inactive objects included, that
 * matches the predicate, or null when none does.
 */
using System;
using System.Linq;
using UnityEngine;

namespace SolleVel.Utils;

public static class UnityObjectFinder
{
    public static T FindObjectOfType<T>(Func<T, bool> match) where T : UnityEngine.Object
    {
        return Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(match);
    }
}
