using UnityEngine;

public class ReassignUvAndColor : MonoBehaviour {
    void OnApplicationPause (bool pause) {
        Debug.Log("OnApplicationPause: " + pause);

        // Only a resume (pause false) triggers the refresh; going to the background does nothing
        // beyond logging.
        if (!pause) {
            // FindObjectsOfType returns only active objects, so renderers that are inactive at
            // resume are skipped.
            Object [] objects = Object.FindObjectsOfType (typeof (SkinnedMeshRenderer));
            foreach (SkinnedMeshRenderer t in objects) {
                Debug.Log("Restoring color and uv for " + t);
                
                Debug.Log ("Vertex 0: " + t.sharedMesh.vertices[0]);
                if (t.sharedMesh.colors.Length > 0)
                    Debug.Log ("Color 0: " + t.sharedMesh.colors[0]);
                if (t.sharedMesh.colors32.Length > 0)
                    Debug.Log ("Color32 0: " + t.sharedMesh.colors32[0]);
                if (t.sharedMesh.uv.Length > 0)
                    Debug.Log ("UV 0: " + t.sharedMesh.uv[0]);

                // Mesh getters return copies, so each line reassigns the same data to make the
                // mesh upload again; vertices go first so the later arrays match the vertex count.
                t.sharedMesh.vertices = t.sharedMesh.vertices;
                t.sharedMesh.colors   = t.sharedMesh.colors;
                t.sharedMesh.colors32 = t.sharedMesh.colors32;
                t.sharedMesh.uv       = t.sharedMesh.uv;
                
                // Needed to restore some models.
                t.sharedMaterial = t.sharedMaterial;
                
                // Restoring values did not work to make sure mesh or texture
                // did not go grey / black we set the shared material texture
                // to itself which causes it to reupload it to the graphics card.
                t.sharedMaterial.mainTexture = t.sharedMaterial.mainTexture;
            }

            
            objects = Object.FindObjectsOfType (typeof (MeshRenderer));
            foreach (MeshRenderer t in objects) {
                Debug.Log("Restoring color and uv for " + t);
                
                // Restoring values did not work to make sure mesh or texture
                // did not go grey / black we set the shared material texture
                // to itself which causes it to reupload it to the graphics card.
                t.sharedMaterial = t.sharedMaterial;
                t.sharedMaterial.mainTexture = t.sharedMaterial.mainTexture;
            }
        }
    }
}
