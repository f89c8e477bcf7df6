/*
 * Declares a single parameterless Tick method that implementing types must provide.
 */
using UnityEngine;
using MelroVik;

public interface ITickable
{
    void Tick();
}
