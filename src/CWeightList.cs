/*
 * Holds per-vertex skinning data: each CVertexWeight pairs a vertex index with a local position
 * and weight, and CWeightList groups an ArrayList of them under one Transform.
 */
using UnityEngine;
using System.Collections;

class CVertexWeight
{
    public int index;
    public Vector3 localPosition;
    public float weight;
    
    public CVertexWeight(int i, Vector3 p, float w)
    {
        index = i;
        localPosition = p;
        weight = w;
    }
}

class CWeightList
{
    public Transform transform;
    public ArrayList weights;
    
    public CWeightList()
    {
        weights = new ArrayList();
    }
}
