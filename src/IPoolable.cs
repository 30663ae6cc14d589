/*
 * Lets any object expose a single Recycle call, with no arguments or result.
 */
using UnityEngine;

public interface IPoolable
{
    void Recycle();
}
