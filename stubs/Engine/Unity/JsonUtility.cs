// Stand-in for Unity's JsonUtility (UnityEngine), written for this project's build and tests: real JSON of public fields via Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine;

public static class JsonUtility
{
    static readonly JsonSerializerSettings Settings = new()
    {
        ContractResolver = new FieldsOnly(),
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    };

    public static string ToJson(object obj, bool prettyPrint = false) =>
        JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

    public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

    sealed class FieldsOnly : DefaultContractResolver
    {
        /// <summary>
        /// Only public instance fields are written; Unity's JsonUtility also writes private fields
        /// marked SerializeField.
        /// </summary>
        protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
            objectType.GetFields(BindingFlags.Public | BindingFlags.Instance).Cast<MemberInfo>().ToList();
    }
}
