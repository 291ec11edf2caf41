/*
 * Each frame turns the shared environment sun to face opposite this object's forward, then sets
 * the bounce light from how far down the sun points: straight down gives maxBounceIntensity, and
 * level or upward gives 0.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

[Serializable]
public class Sun : MonoBehaviour
{

    public float maxBounceIntensity = 0.5f;

    public virtual void Update()
    {

        Quaternion a = Quaternion.FromToRotation(StateControl.environmentSun.transform.forward, -transform.forward);

        StateControl.environmentSun.transform.rotation = a * StateControl.environmentSun.transform.rotation;

        float d = Vector3.Dot(StateControl.environmentSun.transform.forward, -Vector3.up);

        float dn = Mathf.Clamp(d, 0, 1);

        StateControl.environmentBounce.intensity = dn * maxBounceIntensity;
    }
}
