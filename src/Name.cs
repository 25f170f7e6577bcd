/*
 * Creates a centered green text label child showing mName and each frame keeps it 0.6 units above
 * the object, turned to face the main camera.
 */
using UnityEngine;

public class Name : MonoBehaviour {

    public TextMesh mMesh;
    public string mName = "Test";
    // Use this for initialization
    void Start () {
        GameObject go = new GameObject ("Name");
        mMesh = go.AddComponent<TextMesh> ();
        mMesh.transform.parent = transform;

        mMesh.text = mName;
        mMesh.characterSize = .07f;
        mMesh.fontSize = 34;
        mMesh.color = Color.green;
        mMesh.alignment = TextAlignment.Center;
        mMesh.anchor = TextAnchor.MiddleCenter;
        
    }
    void Update() {
        mMesh.transform.position = transform.position + Vector3.up * .6f;
        mMesh.transform.LookAt(Camera.main.transform);
        // Reverses LookAt's facing so the text is not shown mirrored.
        mMesh.transform.forward = -mMesh.transform.forward;
    }
}
