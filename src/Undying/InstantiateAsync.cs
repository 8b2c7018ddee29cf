/*
 * Bolt wait unit that instantiates an Addressables asset under the given parent, waits for the
 * operation, publishes the new instance on the GameObject output and then fires exit, logging how
 * long the load took in real time.
 */
using System.Collections;
using Bolt;
using Ludiq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Undying
{
    public class InstantiateAsync : WaitUnit
    {
        [DoNotSerialize] public ValueInput AssetReference;
        [DoNotSerialize] public ValueInput Parent;
        [DoNotSerialize] public ValueOutput GameObject;

        protected override void Definition()
        {
            base.Definition();
            AssetReference = ValueInput<AssetReferenceWrapper>("AssetReference", null);
            Parent = ValueInput<Transform>("Parent", null);
            GameObject = ValueOutput<UnityEngine.GameObject>("GameObject", null);
        }

        protected override IEnumerator Await(Flow flow)
        {
            AssetReference assetReference = flow.GetValue<AssetReferenceWrapper>(this.AssetReference).asset;
            Transform parent = flow.GetValue<Transform>(Parent);

            // instantiateInWorldSpace false keeps the prefab's local position and rotation
            // relative to the parent; a null parent places the instance at the scene root.
            var handle = Addressables.InstantiateAsync(assetReference, parent, instantiateInWorldSpace: false);
            var startTime = Time.realtimeSinceStartup;
            Debug.Log("InstantiateAsync Start");
            yield return handle;
            Debug.Log($"InstantiateAsync Finish,Name:{handle.Result.name},Time:{Time.realtimeSinceStartup - startTime}");

            // The output has no getter, so it only holds a value after this line runs in the same
            // flow.
            flow.SetValue(GameObject, handle.Result);

            yield return exit;
        }
    }
}
