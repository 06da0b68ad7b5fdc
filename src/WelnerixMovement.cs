/*
 * Fires a projectile and handles what it hits. Launch builds trigger-sphere children for the
 * object's detectors, picks an aim point from the owner's targeting settings, and pushes the
 * rigidbody toward that point. The collision and trigger callbacks send "OnHit" to other
 * WelnerixEvent objects. Trigger contacts with a mesh or a listed tag also freeze the projectile,
 * push nearby rigidbodies and ask the owner to destroy the skill. Launch must run first, because
 * both callbacks do nothing while owner is unset.
 */
using UnityEngine;

namespace Welnerix {
    public class WelnerixMovement : MonoBehaviour {

        public WelnerixEvent owner;
        public WelnerixSkill skill;
        public string instAfter;
        /// <summary>
        /// Passed as the second argument of every "OnHit" call this projectile sends.
        /// </summary>
        public string collisionInstruction = string.Empty;

        public void Launch(float speed, WelnerixEvent who) {
            owner = who;
            Rigidbody rb = GetComponent<Rigidbody>();
            WelnerixEvent detectedObject = null;
            // Default aim point, one unit ahead of the owner along this projectile's forward; the
            // targeting modes below may replace it.
            Vector3 target = owner.transform.position + transform.forward;

            for (int i = 0; i < gameObject.GetComponent<WelnerixEvent>().Detectors.Count; i++) {
                WelnerixEvent ae = gameObject.GetComponent<WelnerixEvent>();
                // A detector child is built only when none exists yet; on later launches the
                // existing child is reused and only its skill is refreshed.
                if (ae.Detectors[i].go_value == null && ae.Detectors[i].go_value == null) {
                    ae.Detectors[i].go_value = new GameObject("Detector_" + ae.Detectors[i].varname);
                    ae.Detectors[i].go_value.transform.parent = transform;
                    ae.Detectors[i].go_value.transform.position = transform.position;
                    ae.Detectors[i].go_value.transform.rotation = transform.rotation;
                    ae.Detectors[i].go_value.layer = gameObject.layer;
                    Rigidbody rbody = ae.Detectors[i].go_value.AddComponent<Rigidbody>();
                    rbody.isKinematic = true;
                    SphereCollider sCol = ae.Detectors[i].go_value.AddComponent<SphereCollider>();
                    sCol.isTrigger = true;
                    // The trigger sphere's radius comes from the detector's f_value.
                    sCol.radius = ae.Detectors[i].f_value;
                    WelnerixDetect det = ae.Detectors[i].go_value.AddComponent<WelnerixDetect>();
                    det.ae = ae;
                    det.detector = ae.Detectors[i].varname;
                }
                WelnerixDetect dtc = ae.Detectors[i].go_value.GetComponent<WelnerixDetect>();
                // Every detector gets the skill of the last Skills entry, so Skills must not be
                // empty here.
                dtc.skill = ae.Skills[ae.Skills.Count - 1].skill;
            }

            if (owner.setting_TargetByClick) {
                for (int i = 0; i < owner.InternalValues.Count; i++) {
                    // The first entry named "LastClickedObject" wins; if none exists, the default
                    // aim point stays.
                    if (owner.InternalValues[i].varname == "LastClickedObject") {
                        detectedObject = owner.InternalValues[i].o_value;
                        break;
                    }
                }
                if (detectedObject) {
                    // Aims above the clicked object's pivot: 1.3 by default, or 0.7 of the
                    // collider's height, so a capsule of height 2 gives 1.4.
                    float distance = 1.3f;
                    if (detectedObject.gameObject.GetComponent<CapsuleCollider>() != null) {
                        distance = detectedObject.gameObject.GetComponent<CapsuleCollider>().height * 0.7f;
                    }
                    else if (detectedObject.gameObject.GetComponent<BoxCollider>() != null) {
                        distance = detectedObject.gameObject.GetComponent<BoxCollider>().bounds.size.y * 0.7f;
                    }
                    target = detectedObject.gameObject.transform.position + new Vector3(0, distance, 0);
                }
            }
            // Checked after click targeting, so it overrides a clicked target when both settings
            // are on.
            if (owner.setting_TargetInTheMiddleOfTheScreen) {
                int wid = Screen.width / 2;
                int hei = Screen.height / 2;
                Ray ray = WelnerixCommon.Instance.GameCamera.ScreenPointToRay(new Vector3(wid, hei));
                // If nothing is hit within 100 units, the aim point is the ray's point 100 units
                // out.
                target = ray.GetPoint(100);
                RaycastHit hit; //criamos um raycast
                if (Physics.Raycast(ray, out hit, 100)) {
                    target = hit.point;
                }
            }
            // Direction is measured from the owner, not from the projectile.
            Vector3 position = owner.transform.position;
            Vector3 direction = target - position;
            // Front mode is checked last and ignores any aim point chosen above.
            if (owner.setting_TargetAtTheFront) {
                direction = transform.forward;
            }
            // When no mode sets a target, the projectile flies straight ahead along its forward.
            rb.AddForce(direction.normalized * speed);
        }

        public void OnCollisionEnter(Collision collision) {
            if (owner) {
                WelnerixEvent obj = collision.gameObject.GetComponent<WelnerixEvent>();
                if (obj && obj != owner) {
                    obj.CallEvent("OnHit", collisionInstruction);
                }
                if (collision.gameObject.GetComponent<MeshFilter>()) {
                    // Removes only this movement component after 0.01 seconds, not the GameObject.
                    Destroy(this, 0.01f);
                }
            }
        }

        public void OnTriggerEnter(Collider other) {
            if (owner) {
                WelnerixEvent obj = other.gameObject.GetComponent<WelnerixEvent>();
                // Skips objects whose name plus "(Clone)" equals this object's name.
                if (obj && obj != owner && other.gameObject.name + "(Clone)" != gameObject.name) {
                    obj.CallEvent("OnHit", collisionInstruction);
                }
                if (other.gameObject != owner.gameObject && other.gameObject.name + "(Clone)" != gameObject.name) {
                    if (other.gameObject.GetComponent<MeshFilter>() || other.gameObject.tag == "ItemWelnerix" || other.gameObject.tag == "PersonWelnerix" || other.gameObject.tag == "TriggerWelnerix" || other.gameObject.tag == "Player") {
                        // Freezes the projectile where it hit.
                        GetComponent<Rigidbody>().isKinematic = true;
                        if (other.gameObject.GetComponent<Rigidbody>()) {
                            // Only when the hit object has a Rigidbody: every rigidbody within 10
                            // units gets an impulse of 10 with an upward modifier of 3.
                            Collider[] hitColliders = Physics.OverlapSphere(transform.position, 10);
                            foreach (Collider hit in hitColliders) {
                                if (hit.GetComponent<Rigidbody>() == null) {
                                    continue;
                                }
                                hit.GetComponent<Rigidbody>().AddExplosionForce(10, transform.position, 10, 3, ForceMode.Impulse);
                            }
                        }
                        // Removal is left to the owner's coroutine, which gets the skill,
                        // instAfter and a 0.01-second delay.
                        StartCoroutine(owner.DestroySkillAfter("other", skill, instAfter, gameObject, 0.01f));
                    }
                }
            }
        }
    }
}
