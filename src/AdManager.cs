/*
 * Initializes the Google Mobile Ads SDK on Start, creates a single banner view and loads an ad
 * into it, then cycles the banner's visibility from Update. The banner starts as shown. It is
 * hidden once the elapsed time passes m_hideTime and shown again after m_showTime, with the timer
 * reset at each switch. Closing the ad also hides it and restarts the hidden interval.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System;
using PELTARO;

/// <summary>
/// SampleAdメンテ用
/// </summary>
public class AdManager : SingletonMonoBehaviourClass<AdManager> {

	BannerView m_bannerView;
	float m_timeElapsed = 0;
	float m_showTime = 10;
	float m_hideTime = 20;

	bool m_isShowingBanner = true;

	void Start()
	{
		Init();
	}

	public void Init()
	{

		// Sample AdMob app ID: ca-app-pub-3940256099942544~3347511713
		string appId = "ca-app-pub-XXXXXXXXXXXXXXXX~XXXXXXXXXX";

		Debug.Log ("MobileAds Initialize");
		// Initialize the Google Mobile Ads SDK.
		MobileAds.Initialize(appId);
		_RequestBanner();
	}

	private void	CreateBanner(Vector2 size = new Vector2(),Vector2 pos = new Vector2()) {
		if (m_bannerView != null) {
			return;
		}
		string adUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";
		AdSize adSize;
		// The default zero vector selects a smart banner; any other size is truncated to whole
		// units.
		if ( size == new Vector2() ) {
			adSize = AdSize.SmartBanner;
		} else {
			adSize = new AdSize ( (int)size.x, (int)size.y);
		}
		Debug.Log ("Banner size:"+adSize.Width+ ","+adSize.Height);
		m_bannerView = new BannerView(adUnitId, adSize, (int)pos.x, (int)pos.y);
		m_bannerView.OnAdClosed += _onAdClosed;
	}

	void _onAdClosed(object sender, EventArgs args){
		m_isShowingBanner = false;
		m_timeElapsed = 0;
		// Enters the hidden phase, so Update shows the banner again after m_showTime.
		ShowBanner(m_isShowingBanner);
	}

	private void _DestroyBanner(){
		if (m_bannerView != null) {
			m_bannerView.Destroy ();
			// Clearing the field lets CreateBanner build a new view.
			m_bannerView = null;
		}
	}

	private void _RequestBanner(){
		
		CreateBanner();
		// Create an empty ad request.
		if (m_bannerView != null) {
			AdRequest request = new AdRequest.Builder()
				.Build();

			// Load the banner with the request.
			m_bannerView.LoadAd(request);
		}
	}

	public void	ShowBanner(bool show)
	{
		if ( m_bannerView != null ) {
			if (show) {
				m_bannerView.Show ();
			} else {
				m_bannerView.Hide ();
			}
		}
	}

	void Update () {
		m_timeElapsed += Time.deltaTime;
		if (m_isShowingBanner) {
			if (m_timeElapsed > m_hideTime) {
				m_isShowingBanner = false;
				ShowBanner(m_isShowingBanner);
				m_timeElapsed = 0;
			}
		} else {
			if (m_timeElapsed > m_showTime) {
				m_isShowingBanner = true;
				ShowBanner(m_isShowingBanner);
				m_timeElapsed = 0;
			}
		} 
	}
}
