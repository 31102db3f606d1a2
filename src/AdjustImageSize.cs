/*
 * Fits this object's camera into the largest centred viewport with a 2:3 width-to-height shape,
 * then destroys the component so the work runs once. A background camera is created only when the
 * static field holds no live camera; it renders nothing and clears the whole screen to black at
 * depth -99, so the bars outside the viewport show black.
 */
using UnityEngine;

public class AdjustImageSize : MonoBehaviour {

	private static Camera _backgroundCamera = null;
	
	void Start () {
	}
	
	void Update () {
	}
	
	void Awake(){
		CreateBackgroundCamera();
		Camera camera = gameObject.GetComponent<Camera>();
		float screenW = (float)Screen.height;
		float screenH = (float)Screen.width;
		float stageW = 1.5f;
		float stageH = screenW/screenH;
		float ratio = 0;
		// stageH holds Screen.height / Screen.width; e.g. 1920x1080 gives 0.5625, ratio 0.375, a
		// centred 720x1080 viewport.
		if(stageW>stageH){
			ratio = stageH/stageW;
			camera.rect = new Rect((1-ratio)*.5f,0,ratio,1);
		}else{
			ratio = stageW/stageH;
			camera.rect = new Rect(0,(1-ratio)*.5f,1,ratio);
		}
		// 関数消す
		Destroy(this);
	}

	/**
	 * 黒背景用のカメラを生成します.
	 */
	private void CreateBackgroundCamera()
	{
		// 既に生成済み 
		if( _backgroundCamera != null )
		{
			return;
		}

		// オブジェクト宣言
		GameObject backgroundCameraObj = new GameObject( "Background Color Camera" );

		// カメラ取得
		_backgroundCamera = backgroundCameraObj.AddComponent<Camera>();
		
		// 指定パラメータ設定
		_backgroundCamera.depth = -99f;
		_backgroundCamera.fieldOfView = 1f;
		_backgroundCamera.farClipPlane = 1.1f;
		_backgroundCamera.nearClipPlane = 1f;
		_backgroundCamera.cullingMask = 0;
		_backgroundCamera.depthTextureMode = DepthTextureMode.None;
		_backgroundCamera.backgroundColor = Color.black;
		_backgroundCamera.renderingPath = RenderingPath.VertexLit;
		_backgroundCamera.clearFlags = CameraClearFlags.Color;
		_backgroundCamera.useOcclusionCulling = false;

		// オブジェクト隠し設定
		backgroundCameraObj.hideFlags = (HideFlags.NotEditable);
	}
}
