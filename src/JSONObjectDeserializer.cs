/*
 * Fills a new T from a JSONObject by reflection. Each public field is looked up under its own name
 * and set from the string, number or bool stored there.
 */
using System;
using System.Reflection;
using UnityEngine;

public class JSONObjectDeserializer {
	public JSONObjectDeserializer() {}
	
	public static T Deserialize<T>(JSONObject jObject) where T:class, new() {
		T obj = new T();
		
		Type type = typeof(T);
		FieldInfo[] fields = type.GetFields();
		
		Debug.Log("Deserializing JSONObject for " + type);
		for(int i = 0; i < fields.Length; i++) {
			if(jObject[fields[i].Name].type == JSONObject.Type.STRING) {
				fields[i].SetValue(obj, jObject[fields[i].Name].str);
			} else if(jObject[fields[i].Name].type == JSONObject.Type.NUMBER) {
				
				// Numbers are cast for int fields, and any other field type receives n
				// unconverted.
				if(fields[i].FieldType == typeof(int)) {
					fields[i].SetValue(obj, (int)jObject[fields[i].Name].n);
				} else {
					fields[i].SetValue(obj, jObject[fields[i].Name].n);
				}
				
			} else if(jObject[fields[i].Name].type == JSONObject.Type.BOOL) {
				fields[i].SetValue(obj, jObject[fields[i].Name].b);
			} else {
				// A field whose JSON value has any other type is logged and left at its default.
				Debug.LogError("There is no valid type deserialization for " + fields[i].Name);
			}
		}
		
		return obj;
	}
}
