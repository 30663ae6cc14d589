/*
 * Declares the delegate type that reports a ShotResult for a damaged target.
 */
using UnityEngine;

namespace Derelicts
{
    public delegate void DamageReceivedDelegate(IDamageable target, ShotResult result);
}
