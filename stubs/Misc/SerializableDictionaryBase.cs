// Stand-in for spacepuppy's com.spacepuppy.Collections.SerializableDictionaryBase: a Dictionary that the
// asset reader and SharpSerializer keep whole. Its JSON form is an array of {"Key": ..., "Value": ...}
// pairs (keys such as Vector2i are not strings), through the converter that SharpSerializer uses.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace com.spacepuppy.Collections
{
    [Serializable]
    [JsonConverter(typeof(Polenter.Serialization.KeyValueListConverter))]
    public abstract class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
