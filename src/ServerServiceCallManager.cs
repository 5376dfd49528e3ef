/*
 * Holds two static string events preset to no-op delegates, so raising them needs no null check.
 */
using System;

using UnityEngine;

public class ServerServiceCallManager {
	public ServerServiceCallManager() {}

	public static event Action<string> OnServiceCallStart = delegate {};
	public static event Action<string> OnServiceCallEnd = delegate {};
}
