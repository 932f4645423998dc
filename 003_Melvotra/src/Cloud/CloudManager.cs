/*
 * Persistent singleton that creates its AnnotationService in CustomAwake and passes itself in as
 * the owner of upload requests.
 */
using UnityEngine;
using Melvotra.Framework;

namespace Cloud
{
    public class CloudManager : PersistentSingletonPrefab<CloudManager>
    {
        public  AnnotationService AnnotationService { get; private set; }

        protected override void CustomAwake()
        {
            base.CustomAwake();
            AnnotationService = new AnnotationService(this);
        }
    }
}
