/*
 * Common base for the console command attributes, limited by AttributeUsage to methods.
 */
using System;

[AttributeUsage(AttributeTargets.Method)]
public class ConCommandBaseAttribute : Attribute
{
}
