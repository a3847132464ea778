/*
 * Shows one numbered hint through HintsManager when an object on the "Vehicle" layer enters this
 * object's sphere trigger. It stores the hint number and trigger radius in the level element's
 * parameter dictionary and reads them back from it. A lock keeps the hint to one showing until the
 * parameters are loaded again or the object state is reset.
 */
using UnityEngine;
using System.Collections.Generic;
using ParkingGame.Levels;

using ParkingGame.Waypoints;
namespace Hints
{
    /// <summary>
    /// Level element that shows a hint when a vehicle passes trough it.
    /// </summary>
    [RequireComponent(typeof(SphereCollider))]
    public class HintsTrigger : LevelElement
    {
        public int hintNumber;

        private int vehicleLayer;

        /// <summary>
        /// Set after the first showing, so later vehicle entries are ignored.
        /// </summary>
        private bool lockHint;

        // Use this for initialization
        void Start()
        {
            vehicleLayer = LayerMask.NameToLayer("Vehicle");
        }

        void OnTriggerEnter(Collider collider)
        {

            if (collider.gameObject.layer != vehicleLayer || lockHint)
                return;

            HintsManager.Instance.ShowHint(hintNumber);
            lockHint = true;
        }

        protected override void ElementParametersLoaded()
        {
            base.ElementParametersLoaded();
            // These are unboxing casts, so the stored values must be exactly an int and a float or
            // the cast throws InvalidCastException.
            hintNumber = (int)elementParameters["hintNumber"];
            var trigger = GetComponent<SphereCollider>();
            trigger.radius = (float)elementParameters["triggerRadius"];
            trigger.isTrigger = true;
            lockHint = false;
        }

        protected override void ElementParametersSaving()
        {
            base.ElementParametersSaving();
            if (elementParameters == null)
            {
                elementParameters = new Dictionary<object, object>();
            }

            elementParameters["hintNumber"] = hintNumber;
            var trigger = GetComponent<SphereCollider>();
            elementParameters["triggerRadius"] = trigger.radius;
        }

        public override void ResetObjectState()
        {
            base.ResetObjectState();
            lockHint = false;
        }
    }

}
