/*
 * Reads and writes one JSON file as a single object of type T, using the shared JsonUtils
 * serializer settings and the system default encoding. Load deserializes the file; when the JSON
 * yields null it returns a new T, and otherwise it passes the data to the subclass's OnLoaded hook
 * before returning it. Subclasses can call UpdateDuplicateIDs from that hook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Salamandra.Common.Utils;
using Salamandra.Engine.Domain;
using Newtonsoft.Json;

namespace Salamandra.Engine.Services.Loaders
{
    public abstract class BaseJsonLoader<T> where T : class, new()
    {
        public abstract void OnLoaded(T data);

        public T Load(string filename)
        {
            var data = JsonConvert.DeserializeObject<T>(File.ReadAllText(filename, Encoding.Default), JsonUtils.SerializerSettings);
            if (data == null)
            {
                // A null result skips OnLoaded, so the new T gets no post-load processing.
                return new T();
            }
            else
            {
                OnLoaded(data);
            }
            return data;
        }

        public void Save(string filename, T data)
        {
            var json = JsonConvert.SerializeObject(data, JsonUtils.SerializerSettings);
            File.WriteAllText(filename, json, Encoding.Default);
        }

        protected void UpdateDuplicateIDs(IEnumerable<BaseRecord> data)
        {
            var duplicateIDs = data.GroupBy(x => x.Id).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
            if (duplicateIDs.Count > 0)
            {
                // If any Id repeats, every record is renumbered from 1 in enumeration order: Ids
                // 3, 3, 7 become 1, 2, 3. Without duplicates, Ids are left unchanged.
                for (var i = 0; i < data.Count(); i++)
                {
                    data.ElementAt(i).Id = (i + 1);
                }
            }
        }
    }
}
