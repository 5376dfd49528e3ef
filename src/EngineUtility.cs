/*
 * Shared engine types: four transform attach modes and two callback delegates, one of which
 * receives a bundle download handle.
 */
using System.Security;
using System.Security.Cryptography;

using Models;

using UnityEngine;

public enum TransformAttachMode
{
    PARENT_ORIGIN,
    RETAIN_LOCAL_TRANSFORM,
    RETAIN_GLOBAL_TRANSFORM,
    TRANSLATE_ONLY,
}
public delegate void VoidCallback();
public delegate void WWWCallback(BundleDownloadHandle handle);
