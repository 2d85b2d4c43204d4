/*
 * Caches the display language, filling it on first read from Unity's system language and folding
 * every Chinese variant into "Chinese".
 */
using System;
using System.Linq;

public class CurrentLanguage {
    private static string _language;
    public static string Language {
	get {
	    if (string.IsNullOrEmpty (_language) ) {
		_language = UnityEngine.Application.systemLanguage.ToString();
		if (_language.Contains("Chinese")) {
		    _language = "Chinese";
		}
	    }
	    return _language;
	}
	set {
	    _language = value;
	}
    }
}
