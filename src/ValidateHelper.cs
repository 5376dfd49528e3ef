/*
 * Fluent argument checks: a chain starts from Begin, which yields null. Each check either throws
 * its exception or returns the chain, creating a Validation with IsValid set when the chain was
 * null.
 */
using System;
using UnityEngine;

public static class ValidateHelper
{
	public static Validation Begin()
	{
        return null;
	}
}

public sealed class Validation
{
	public bool IsValid { get; set; }
}

public static class ValidationExtensions
{
	private static Validation Check<T>(this Validation validation, Func<bool> filterMethod, T exception) where T :Exception
	{
		if (filterMethod())
		{
            return validation ?? new Validation { IsValid = true };
		}

		throw exception;
	}

	public static Validation Check(this Validation validation, Func<bool> filterMethod)
	{
		return validation.Check(filterMethod, new Exception("Parameter InValid!"));
	}

	public static Validation NotNull(this Validation validation, UnityEngine.Object obj)
	{
		// The ArgumentNullException and its message are built on every call, before the check
		// runs.
		return validation.Check(() => obj != null,
		    new ArgumentNullException(string.Format("The object {0} can't be null", obj)));
	}
}
