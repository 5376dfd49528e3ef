/*
 * Keeps a singleton table of named camera presets, each a position, Euler rotation and field of
 * view. InitManager fills the table from the "Camera" parameter table, with one preset per row and
 * values read from the Position, Rotation and FOV columns. If no ParameterManager exists it falls
 * back to LoadConfig, which returns false, so an error is logged and the table stays as it was.
 * Lookups and removals trim the name they are given, and the Name setter trims too, so keys carry
 * no surrounding spaces. Each public operation first checks through ConfirmDbInit that the table
 * exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CameraConfiguration : SingletonComponent<CameraConfiguration>
{
    public class ConfData
    {
        private string m_name = "Camera 0";
        private Vector3 m_position = Vector3.zero;
        private Vector3 m_rotAngles = Vector3.zero;
        private float m_fov = 45.0f;

        public ConfData()
        {
        }

        /// <summary>
        /// Copies each value; Vector3 is a struct, so the new preset shares no position or angles
        /// with the source.
        /// </summary>
        public ConfData(ConfData p_rhs)
        {
            m_name = p_rhs.Name;
            m_position = p_rhs.Position;
            m_rotAngles = p_rhs.EulerAngles;
            m_fov = p_rhs.Fov;
        }

        public string Name
        {
            // Trimming here keeps keys consistent with the trimmed names GetCamera and
            // RemoveCamera look up.
            set { m_name = value.Trim(); }
            get { return m_name; }
        }

        public Vector3 Position
        {
            set { m_position = value; }
            get { return m_position; }
        }

        /// <summary>
        /// Stored as Euler angles, so a quaternion written here reads back rebuilt from those
        /// angles.
        /// </summary>
        public Quaternion Rotation
        {
            set { m_rotAngles = value.eulerAngles; }
            get { return Quaternion.Euler(m_rotAngles); }
        }

        public Vector3 EulerAngles
        {
            set { m_rotAngles = value; }
            get { return m_rotAngles; }
        }

        public float Fov
        {
            set { m_fov = value; }
            get { return m_fov; }
        }
    }

    private CameraConfiguration()
    {
    }

    private static readonly string ms_cameraConfName = "Camera";

    public static string CameraConfigName => ms_cameraConfName;

    private Dictionary<string, ConfData> m_cameras = new Dictionary<string, ConfData>();

    /// <summary>
    /// Returns the live dictionary, so callers' edits skip the duplicate and missing checks below.
    /// </summary>
    public Dictionary<string, ConfData> Cameras
    {
        get { return m_cameras; }
    }

    public ConfData GetCamera(string p_name)
    {
        if (!ConfirmDbInit())
            return null;

        // A missing name logs an error and yields null, so callers must check the result.
        ConfData retCamera = null;
        string name = p_name.Trim();
        if (m_cameras.ContainsKey(name))
        {
            retCamera = m_cameras[name];
        }
        else
        {
            Dbg.LogError("Could not find the camera with name : " + name, Dbg.NBLogType.COMMON_ERROR);
        }

        return retCamera;
    }

    public void AddCamera(ConfData p_newCam)
    {
        if (!ConfirmDbInit())
            return;

        // A duplicate name only logs a warning, and the first preset stays in place.
        if (m_cameras.ContainsKey(p_newCam.Name))
        {
            Dbg.LogWarn("Camera with the name '" + p_newCam.Name + "' already been added.", Dbg.NBLogType.COMMON_WARNING);
        }
        else
        {
            m_cameras.Add(p_newCam.Name, p_newCam);
        }
    }

    public void RemoveCamera(string p_name)
    {
        if (!ConfirmDbInit())
            return;

        string name = p_name.Trim();
        if (m_cameras.ContainsKey(name))
        {
            m_cameras.Remove(name);
        }
        else
        {
            Dbg.LogWarn("Could not find the camera with name : " + name, Dbg.NBLogType.COMMON_WARNING);
        }
    }

    /// <summary>
    /// Guards against the dictionary being set to null.
    /// </summary>
    bool ConfirmDbInit()
    {
        if (m_cameras == null)
        {
            Dbg.LogError("Camera configuration database hasn't been initialized.", Dbg.NBLogType.COMMON_ERROR);
            return false;
        }

        return true;
    }

    public void InitManager()
    {
        NBProfiler.BeginTask("[CAMERA_CONFIGURATION][INIT_MANAGER]");

        if (SingletonComponent<ParameterManager>.Instance == null)
        {
            if (!LoadConfig())
            {
                Dbg.LogError("Camera configuration initialization failed.", Dbg.NBLogType.COMMON_ERROR);
            }
        }
        else
        {
            ParameterManager paramManager = SingletonComponent<ParameterManager>.Instance;

            NBBinaryFormat rDbs = paramManager.GetParametersFor(ms_cameraConfName);
            int colIndexPos = rDbs.ColumnsNames["Position"];
            int colIndexRot = rDbs.ColumnsNames["Rotation"];
            int colIndexFov = rDbs.ColumnsNames["FOV"];

            // Clearing first lets a repeated InitManager rebuild the table rather than add to it.
            m_cameras.Clear();
            for (int i = 0; i < rDbs.RowsCount; i++)
            {
                ConfData newCamDef = new ConfData();
                newCamDef.Name = rDbs.RowsNames[i];
                newCamDef.Position = rDbs.GetDataAsVector3(i, colIndexPos);
                newCamDef.EulerAngles = rDbs.GetDataAsVector3(i, colIndexRot);

                float fov = rDbs.GetDataGeneric<float>(i, colIndexFov);
                // A FOV of zero or less keeps the 45 degree default.
                if (fov > 0)
                {
                    newCamDef.Fov = fov;
                }

                // Dictionary.Add throws on a repeated row name, unlike AddCamera, which only
                // warns.
                m_cameras.Add(newCamDef.Name, newCamDef);
            }
        }

        // Reports the camera step to the progress bar on both branches, even after a failed load.
        Messenger<LoadingProgressManager.LoadProgress>.Invoke("progress_bar", LoadingProgressManager.LoadProgress.CameraConfig);

        NBProfiler.EndTask("[CAMERA_CONFIGURATION][INIT_MANAGER]");
    }

    public bool LoadConfig()
    {
        return false;
    }

    public void SaveConfig()
    {
    }
}
