using UnityEngine;

// Automatically created file on : 24/02/2016 13:46:46
// It is needed to be able to force the Inspector to refresh itself if options are changed outside the debug console. 
// https://forum.unity3d.com/threads/onvaluechanged-for-simple-fields-on-custom-attribute-drawer.364950/

public delegate void SROptionsPropertyChanged(object sender, string propertyName);
