/*
 * Spawns a given hit-zone prefab at this object's pose as its child; the full hit also shakes the
 * camera and places a sound echo.
 */
using UnityEngine;

public class IaEvents : MonoBehaviour {
	
	void CreateHitZone (GameObject hitzone){
		GameObject hitZone = (GameObject)Instantiate(hitzone, transform.position, transform.rotation);
		// Parenting keeps the zone following this object as it moves.
		hitZone.transform.parent = transform;
		MasterManager.mainCameraControl.SetBuzz(transform.position,12f,0.1f,0.5f,0.5f);
		// Vector3.forward is the world z axis, so the echo sits three units along world z whatever
		// this object faces.
		GameObject soundEcho = Utils.Instantiate(Resources.Load("Prefabs/Utils/SoundEcho"),transform.position+3*Vector3.forward,Quaternion.identity) as GameObject;
		soundEcho.GetComponent<SoundEcho>().radius = 5;
		soundEcho.GetComponent<SoundEcho>().unscaledTime = true;
    }
    void CreatePreHitZone(GameObject hitzone)
    {
        GameObject hitZone = (GameObject)Instantiate(hitzone, transform.position, transform.rotation);
        hitZone.transform.parent = transform;
    }
}
