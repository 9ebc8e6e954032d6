/*
 * Base type whose Execute does nothing unless a subclass overrides it.
 */
using UnityEngine;

public class Command
{
    public Command()
    {

    }
    public virtual void Execute()
    {

    }    
}
