/*
 * Caches the renderers, audio sources, Element and LODManager components under this object when
 * Start runs. The IsVisible property then switches all of them on or off together. The lists are
 * filled only once, so children added after Start are not affected.
 */
using UnityEngine;
using System.Collections.Generic;

public class VisibilityManager : MonoBehaviour
{
private bool isVisible=true;
	private List<Renderer> renderersToManage=new List<Renderer>();
	private List<AudioSource> sourcesToManage=new List<AudioSource>();
	private List<Element> toesToManage=new List<Element>();
	private List<LODManager> lodsToManage=new List<LODManager>();
	
		
	// Use this for initialization
	void Start ()
	{
		foreach(Renderer r in GetComponentsInChildren<Renderer>())
		{
			renderersToManage.Add(r);
		}
		foreach(AudioSource sources in GetComponentsInChildren<AudioSource>())
		{
			sourcesToManage.Add(sources);
		}
		foreach(Element toes in GetComponentsInChildren<Element>())
		{
			toesToManage.Add(toes);
		}
				foreach(LODManager lods in GetComponentsInChildren<LODManager>())
		{
			lodsToManage.Add(lods);
		}
	}	

	public bool IsVisible{
		get{return isVisible;}
		set{
			// Changes are pushed only when the value differs. Because the field starts true,
			// setting true before anything has hidden the object does nothing.
			if(isVisible!=value){
		isVisible=value;
			foreach(Renderer r in renderersToManage)
		{
			r.enabled=isVisible;
		}
		foreach(AudioSource sources in sourcesToManage)
		{
			sources.enabled=isVisible;
		}
    	foreach(Element toes in toesToManage)
		{
			toes.IsVisible=isVisible;
		}
     	foreach(LODManager lods in lodsToManage)
		{
			lods.IsVisible=isVisible;
		}
			}
		}}
	}
