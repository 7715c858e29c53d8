/*
 * Attribute that accepts a type, but its constructor stores nothing.
 */
using System;
using AOT;
using UnityEngine;


public sealed class MonoPInvokeCallbackAttribute : Attribute
{
    public MonoPInvokeCallbackAttribute(Type type)
    {
    }
}
