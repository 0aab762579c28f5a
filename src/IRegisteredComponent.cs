/*
 * Declares one method through which implementing components return a System.Type.
 */
using System;

public interface IRegisteredComponent
{
    Type GetRegisteredComponentBaseClassType();
}
