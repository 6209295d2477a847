using UnityEngine;
using LitJson;

namespace LitJson
{
    /// <summary>
    /// 논리적으로 타당한 기능
    /// </summary>
    public static class ExJsonData
    {
        /// <summary>
        /// 해당 필드가 존재하는지 여부
        /// </summary>
        public static bool HasField(this JsonData json, string name)
        {
            // Non-objects always report false instead of throwing.
            return json.IsObject && json.Keys.Contains(name);
        }

        /// <summary>
        /// 해당 필드 값
        /// </summary>
        public static JsonData GetField(this JsonData json, string name)
        {
            // Non-objects return null.
            return json.IsObject ? json[name] : null;
        }

        /// <summary>
        /// 필드 추가
        /// </summary>
        public static void AddField(this JsonData json, string key, object value)
        {
            // The call is silently ignored when the target is not an object.
            if (json.IsObject == false)
                return;

            // value가 JsonData가 아닐경우 형변환
            if ( !(value is JsonData) && value != null)
                value = new JsonData(value);

            // A null value is stored as a null field.
            json[key] = (value as JsonData);
        }

        public static string Print(this JsonData json)
        {
            return json.ToJson();
        }
    }
}
