/*
 * Rebuilds an event banner screen from Globals.BannerData each time the menu is entered. Enter
 * destroys every child not tagged Background, and BuildBanner then creates a Container stretched
 * to the background with one positioned holder per banner item. Widgets are switched on only after
 * that build. Each item becomes a button prefab, a text label, or a texture whose image
 * LoadWebImages downloads in a coroutine and sizes once it arrives. Initialize and Exit switch the
 * widgets off, so the menu stays hidden outside Enter.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using NinjaWarriorClassLib.Reply;
using NinjaWarriorClassLib.Banner;
using Ixnonex.NinjaWarrior;

/// <summary>
///  Event Menu Class
/// </summary>
public class Menu_Event : Menu_Base 
{
    GameObject scaleParent;
    Transform backgroundObject;

    GameObject container;

    Dictionary<string, UIWidget> widgetRequests = new Dictionary<string, UIWidget>();
    Dictionary<string, Vector2> widgetPositions = new Dictionary<string, Vector2>();

    Vector2 backgroundDims = new Vector2(0, 0);

    static Dictionary<string, int> jn;
    /// <summary>
    /// Initializes the event menu
    /// </summary>
    public override void Initialize()
    {
        // Widgets start hidden; Enter turns them on only after the banner has been rebuilt.
        UIUtils.SetUIWidgetRecursively(gameObject, false);

    }

    /// <summary>
    /// Enters the event menu
    /// </summary>
    /// <param name="opParams">op parameters</param>
    public override void Enter(string opParams)
    {
        // Children tagged Background survive so BuildBanner can find the background by tag and
        // size the container against it. Unity's Destroy takes effect at the end of the frame, so
        // the old children still exist while BuildBanner runs.
        foreach (Transform t in gameObject.transform)
        {
            if (t.tag != "Background")
            {
                Debug.Log(t.gameObject.name + " - being destroyed");
                Destroy(t.gameObject);
            }
        }
        BuildBanner();
        
        // Enabling runs after BuildBanner so the freshly created holders are included in the
        // recursive switch.
        UIUtils.SetUIWidgetRecursively(gameObject, true);

    }
    IEnumerator LoadWebImages(UITexture texture, BannerItem item)
    {

        if (item.url != null)
        {
            if(item.url.Contains("nw://"))
                yield break;
            WWW loader = new WWW(item.url);

            yield return loader;

            // When the download yields no texture, the widget is left as it was.
            if (loader.texture != null)
            {

                //put a null parent so that when we change the scale of the texture, it won't change the text attached to the children as well
                var p = texture.transform.parent; 
                texture.transform.parent = null;

                texture.mainTexture = loader.texture;

                // Without dims the scale equals the image's pixel size, so a 256x64 download gives
                // a scale of (256, 64, 1). With dims, those values are used instead.
                if (item.dims == null)
                {
                    texture.transform.localScale = new Vector3(texture.mainTexture.width, texture.mainTexture.height, 1f);
                }
                else
                {
                    texture.transform.localScale = new Vector3(item.dims.x, item.dims.y, 1f);
                }

                // Reattaching to the saved parent puts the sized texture back in its holder.
                texture.transform.parent = p;
            }
        }
        yield return null;
    }
    /// <summary>
    /// Builds the banner from the downloaded banner data
    /// </summary>
    public void BuildBanner()
    {
        Shader s = Shader.Find("Unlit/Transparent Colored Overlay");


        //Load stuffz
        Texture2D btn_left_arrow = (Texture2D)Resources.  
            Load("UI/Atlases/Arrow");

        // This tag lookup must find an object; its measured dimensions drive the item placement
        // below.
        backgroundObject = GameObject.FindGameObjectWithTag("Background").transform;
        backgroundDims = UIUtils.GetWidgetAbsoluteDimensions(backgroundObject);


        container = new GameObject("Container");
        container.transform.localScale = backgroundObject.localScale;
        container.transform.parent = container.transform;

        //This is because of the clipping region of the Banner.
        //  The banner is a prefab that is a child of MenuManager
        //  in addition to clipping, it has hard coded values for its initialization 
        //      which will then be added up with the current position based on resolution...
        container.transform.parent = transform;

        // UIStretch with Style.Both sizes the container to the background widget in both axes.
        UIStretch stretch = container.AddComponent<UIStretch>();

        if (stretch != null)
        {
            stretch.widgetContainer = backgroundObject.GetComponent<UIWidget>();
            stretch.style = UIStretch.Style.Both;
        }

        UIFont font = (UIFont)Resources.Load("UI/Fonts/font_bold", typeof(UIFont));

        
        if (Globals.BannerData.items != null)
        {
            foreach (NinjaWarriorClassLib.Banner.BannerItem item in Globals.BannerData.items)
            {
                IxnonexDebug.Log(item.name + " " + item.Type);

                GameObject obj = GameObject.Find("NW_UI_TOP_BANNER");
                Vector2 barDims = TopBar.GetBarDimensions();
                Vector2 scrnDims = TopBar.GetScreenDimensions();
                scrnDims.y -= barDims.y;

                // Re-finds the background if it was destroyed after the lookup at the top.
                if (backgroundObject == null)
                {
                    backgroundObject = GameObject.FindGameObjectWithTag("Background").transform;
                    backgroundDims = UIUtils.GetWidgetAbsoluteDimensions(backgroundObject);
                }

                GameObject holder = new GameObject(item.name);
                // pos is scaled by half the background size, with y negated so a larger pos.y
                // moves the holder down. For example, pos (0.5, 0.2) on a 960x640 background gives
                // (240, -64, -11). The holder has no parent yet, so this is a world position, and
                // assigning the parent next keeps it in world space.
                holder.transform.localPosition = new Vector3(item.pos.x* backgroundDims[0] * 0.5f, -item.pos.y* backgroundDims[1] * 0.5f, -11f);
                holder.transform.parent = container.transform;
               
                    // Type picks the widget: "Button" and "Item" are matched exactly, and any
                    // other value falls to the texture case.
                    switch (item.Type)
                    {
                        case "Button":
                            GameObject btnObj = (GameObject)Instantiate(Resources.Load("UI/NW_EVENT_BUTTON"));
                            btnObj.transform.parent = holder.transform;

                            btnObj.transform.position = Vector3.one;
                            // This offset is relative to the holder and replaces the world
                            // position set just above.
                            btnObj.transform.localPosition = Vector3.one;

                            UILabel lbl = btnObj.GetComponentInChildren<UILabel>();
                            // A null text keeps whatever the prefab's label already shows.
                            if (item.text != null)
                                lbl.text = item.text;
                            break;
                        case "Item":
                            UILabel label = holder.AddComponent<UILabel>();
                            
                            label.text = item.text;
                            label.font = font;
                            // The label's text size comes from multiplying its current scale by
                            // 30.
                            label.transform.localScale *= 30;
                            label.pivot = UIWidget.Pivot.TopLeft;
                            // This puts the whole menu hierarchy on layer 8, not only this holder.
                            UIUtils.AssignLayerRecursively(transform, 8);
                            break;
                        default:
                            UITexture tex = holder.AddComponent<UITexture>();
                            tex.shader = s;
                            tex.pivot = UIWidget.Pivot.TopLeft;
                            UIUtils.AssignLayerRecursively(transform, 8);
                            
                            // The texture is added at once and filled in later by the coroutine,
                            // so items appear before their images arrive.
                            StartCoroutine(LoadWebImages(tex, item));


                            break;
                    }
            }
        }
        else
        {
            // A non-null but empty list builds nothing and logs nothing.
            Debug.LogError("No entries for banner items!");
        }

    }


    /// <summary>
    /// Updates the event menu
    /// </summary>
    public override void Update()
    {
        Vector3 scale = new Vector3(1f, 1f, 1f);
    }

    /// <summary>
    /// Exits the event menu
    /// </summary>
    public override void Exit()
    {
        // Hides the widgets; the built children stay until the next Enter destroys them.
        UIUtils.SetUIWidgetRecursively(gameObject, false);
        

    }

    /// <summary>
    /// Receives a menu event from another entity
    /// </summary>
    public override void ReceiveEvent(MenuEventParam param)
    {

    }

}
