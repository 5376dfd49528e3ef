/*
 * Shared delegate types for callbacks with zero, one or two typed arguments, asset loads and
 * subtitle closing.
 */
using UnityEngine;

public delegate void Callback();
public delegate void PopupCallback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);
public delegate void LoaderCallback(object asset);
public delegate void CloseSubtitleCallback(object[] p_param);
