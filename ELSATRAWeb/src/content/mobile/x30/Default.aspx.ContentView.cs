/*
 * Builds the HTML control trees for the mobile page's content area: picture thumbnail grids, a
 * title header, menu list rows with icons and expandable playlist sublists, cover art and metadata
 * panels, a play button, the sort/search bar and a device information table. Most methods read the
 * newest menu level, the last element of pageMenu, and either append controls to contentArea or
 * return them for a caller to place. GetHtmlMetaData stores its parsed metadata in MetaDataList,
 * which GetHtmlCoverArt reads for its cache token; if cover art is built while MetaDataList is
 * null, a random token is used instead. Display_Sort_Search_Bar and Display_Device_Info also save
 * copies of pageMediaSort and pageMenu into session state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.IO;
using Utility.Common;

public partial class MobileDevice30_Default : System.Web.UI.Page
{
    /// <summary>
    /// Adds a header, then one thumbnail block for every entry in the newest level's ButtonItems.
    /// The key argument only picks the item whose folder names the header. Each ButtonItems key
    /// must also exist in MediaItems, or the lookups inside the loop throw.
    /// </summary>
    protected void DisplayPictureInfo(string key)
    {
        // When tracing is on, logs the method name with the page device's name and id, writing
        // "null" for both when no device is set; every method here opens with this same block.
        if (bTrace)
        {
            MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();

            Trace(String.Format("{0}(): {1} ({2})", mb.Name,
                                (pageDevice != null ? pageDevice.DeviceName : "null"),
                                (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }

        // The newest menu level is the one on screen; with an empty pageMenu idx is -1 and the
        // indexing below throws.
        Int32 idx = pageMenu.Count - 1;
        // Splits the item's folder on backslashes, e.g. "D:\Pictures\Holiday\a.jpg" gives the
        // folder "D:\Pictures\Holiday" and the parts ["D:", "Pictures", "Holiday"].
        String[] aPath = Path.GetDirectoryName(pageMenu[idx].MediaItems[key].Path).Split('\\');
        // With two or more parts the header is "Holiday" over "Pictures"; with a single part the
        // title is empty and that part becomes the subtitle.
        String strFolderTitle = aPath.Length >= 2 ? aPath[aPath.Length -1] : String.Empty;
        String strParentFolderTitle = aPath.Length >= 2 ? aPath[aPath.Length - 2] : aPath[0];

        CreateMediaContentHeader(strFolderTitle, strParentFolderTitle);

        // Each thumbnail container gets a distinct ID from this counter: divImg_3000, divImg_3001
        // and so on, in ButtonItems order.
        int divIndex = 3000;
        foreach (KeyValuePair<string, string> Item in pageMenu[idx].ButtonItems)
        {
            string filename = Path.GetFileName(pageMenu[idx].MediaItems[Item.Key].Path);
            HtmlGenericControl divImgDescContainer = new HtmlGenericControl("div");
            divImgDescContainer.Attributes.Add("class", "imageViewer");

            HtmlGenericControl divImgContainer = new HtmlGenericControl("div");
            divImgContainer.ID = "divImg_" + divIndex;

            HtmlGenericControl divImgAnchor = new HtmlGenericControl("a");
            // Screen size comes from session strings; a missing value converts to 0, non-numeric
            // text throws, and values above 32767 overflow Int16. For a 480x800 screen maxsize is
            // 800, so the full view asks for Width=800 and Height=0.
            int maxsize = Math.Max(Convert.ToInt16((string)Session["ScreenWidth"]), Convert.ToInt16((string)Session["ScreenHeight"]));
            // The display name is URL-encoded into the Cache parameter; the finished URL is then
            // JavaScript-encoded so quotes cannot break out of the single-quoted ShowImagePlayer
            // argument.
            string onclickurl = String.Format("ImageHandler/{0}?ButtonID={1}&Width={2}&Height={3}&type=Picture&Cache={4}",
                                        filename, Item.Key, maxsize, 0,
                                        HttpUtility.UrlEncode(pageMenu[idx].MediaItems[Item.Key].DisplayName));
            divImgAnchor.Attributes.Add("onclick", string.Format("ShowImagePlayer('{0}');", HttpUtility.JavaScriptStringEncode(onclickurl)));


            // Same handler URL as the full view, but the thumbnail asks for Width=0 and
            // Height=150.
            string imgthumbnailurl = String.Format("ImageHandler/{0}?ButtonID={1}&Width={2}&Height={3}&type=Picture&Cache={4}",
                                        filename, Item.Key, 0, 150,
                                        HttpUtility.UrlEncode(pageMenu[idx].MediaItems[Item.Key].DisplayName));
            HtmlGenericControl imgthumbnail = new HtmlGenericControl("img");
            imgthumbnail.Attributes.Add("src", imgthumbnailurl);
            HtmlGenericControl divImgDesc = new HtmlGenericControl("div");
            // InnerText HTML-encodes the display name, so markup in a name shows as text.
            divImgDesc.InnerText = pageMenu[idx].MediaItems[Item.Key].DisplayName;
            divImgDesc.Attributes.Add("class", "desc");

            // Resulting nesting: div.imageViewer > div#divImg_N > a (with the onclick) > img, with
            // div.desc as the sibling of the anchor.
            divImgAnchor.Controls.Add(imgthumbnail);
            divImgContainer.Controls.Add(divImgAnchor);
            divImgContainer.Controls.Add(divImgDesc);
            divImgDescContainer.Controls.Add(divImgContainer);
            contentArea.Controls.Add(divImgDescContainer);
            divIndex++;
        }
    }

    /// <summary>
    /// Appends a contentHeader div holding a large bold title line and an italic subtitle line to
    /// contentArea. Callers run it before adding their content so the header renders first.
    /// InnerText encodes both strings.
    /// </summary>
    protected void CreateMediaContentHeader(string strTitle, string strSubtitle)
    {
        if (bTrace)
        {
            MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();

            Trace(String.Format("{0}(): {1} ({2})", mb.Name,
                                (pageDevice != null ? pageDevice.DeviceName : "null"),
                                (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }

        HtmlGenericControl divContainer = new HtmlGenericControl("div");
        divContainer.Attributes.Add("class", "contentHeader");

        HtmlGenericControl divSubContainer = new HtmlGenericControl("div");

        HtmlGenericControl pTitle = new HtmlGenericControl("p");
        pTitle.Style.Add(HtmlTextWriterStyle.FontSize, "150%");
        pTitle.Style.Add(HtmlTextWriterStyle.FontWeight, "700");
        pTitle.Style.Add("line-height", "0.1em");
        pTitle.InnerText = strTitle;
        divSubContainer.Controls.Add(pTitle);

        HtmlGenericControl pSubTitle = new HtmlGenericControl("p");
        pSubTitle.Style.Add(HtmlTextWriterStyle.FontStyle, "Italic");
        pSubTitle.InnerText = strSubtitle;
        divSubContainer.Controls.Add(pSubTitle);

        divContainer.Controls.Add(divSubContainer);
        contentArea.Controls.Add(divContainer);

    }


    /// <summary>
    /// Builds one menu row for key at level menuIndex and returns it as an li. img records whether
    /// an icon was added, and pDesc whether the row has a second visual line; an icon counts as
    /// one. Both flags drive the layout tweaks at the end.
    /// </summary>
    protected HtmlGenericControl GetMenuButton(int menuIndex, string key)
    {
        if (bTrace)
        {
            MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();

            Trace(String.Format("{0}(): {1} ({2})", mb.Name,
                                (pageDevice != null ? pageDevice.DeviceName : "null"),
                                (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }



        bool img = false;
        bool pDesc = false;
        string itemCountPrefix = String.Empty;


        // The key becomes the button's ID and the button posts back to Menu_Click; the client
        // script runs first and returns true so the postback still happens.
        LinkButton linkbutton = new LinkButton();
        linkbutton.ID = key;
        // The label is the button's text too (handlers read it); set before the child controls.
        linkbutton.Text = pageMenu[menuIndex].ButtonItems[key];
        linkbutton.OnClientClick = "javascript: animateMenu(this); return true;";
        linkbutton.Click += new EventHandler(Menu_Click);
        HtmlGenericControl divoffset = new HtmlGenericControl("div");
        linkbutton.Controls.Add(divoffset);
        // Icon choice: a custom ButtonImg entry wins; otherwise PLAY_MEDIA_PATH and
        // BROWSE_PLAYLIST_LIST items get the stock play icon; anything else gets no icon.
        if (pageMenu[menuIndex].ButtonImg.ContainsKey(key))
        {
            HtmlGenericControl imgIcon = new HtmlGenericControl("img");
            imgIcon.Attributes.Add("src", pageMenu[menuIndex].ButtonImg[key]);
            imgIcon.Style.Add("width", "60px");
            imgIcon.Style.Add("height", "60px");
            divoffset.Controls.Add(imgIcon);
            img = true;
            pDesc = true;
        }
        else if (pageMenu[menuIndex].MediaItems.ContainsKey(key))
        {
            if (pageMenu[menuIndex].MediaItems[key].Command.Equals("PLAY_MEDIA_PATH") ||
                pageMenu[menuIndex].MediaItems[key].Command.Equals("BROWSE_PLAYLIST_LIST"))
            {
                HtmlGenericControl imgIcon = new HtmlGenericControl("img");
                imgIcon.Attributes.Add("src", "images/ELSATRA-Play-Icon-60x60.png");
                imgIcon.Style.Add("width", "60px");
                imgIcon.Style.Add("height", "60px");
                divoffset.Controls.Add(imgIcon);
                img = true;
                pDesc = true;
            }
        }


        // Hidden list of playlist entries with ID sub_<key>; it is only attached to the row when
        // at least one entry exists.
        HtmlGenericControl subList = new HtmlGenericControl("ul");
        subList.Style.Add(HtmlTextWriterStyle.Display, "none");
        subList.ID = String.Format("sub_{0}", key);
        string[] items = new string[0];
        if (pageMenu[menuIndex].MediaItems.ContainsKey(key) &&
            pageMenu[menuIndex].MediaItems[key].Command.Equals("BROWSE_PLAYLIST_LIST"))
        {
            // For playlist lists the description holds comma-separated entries, e.g. "a,b,c" gives
            // 3 entries and the prefix "3 items: ". ButtonDesc must contain the key here. An empty
            // description still splits into one empty entry, so this branch always yields a
            // sublist.
            items = Regex.Split(pageMenu[menuIndex].ButtonDesc[key], ",");
            itemCountPrefix = String.Format("{0} items: ", items.Length);
            foreach (string item in items)
            {
                HtmlGenericControl subli = new HtmlGenericControl("li");
                subli.Style.Add(HtmlTextWriterStyle.Height, "30px");
                subli.Style.Add(HtmlTextWriterStyle.BackgroundColor, "#111111");
                HtmlGenericControl spanSubDesc = new HtmlGenericControl("span");
                spanSubDesc.Style.Add(HtmlTextWriterStyle.FontWeight, "bold");
                spanSubDesc.InnerText = item;
                subli.Controls.Add(spanSubDesc);
                subList.Controls.Add(subli);
            }
        }

        //clear display text 
        HtmlGenericControl linkContents = new HtmlGenericControl("span");
        //left
        HtmlGenericControl leftContents = new HtmlGenericControl("span");
        //Button Name
        HtmlGenericControl h3 = new HtmlGenericControl("h3");
        h3.InnerText = pageMenu[menuIndex].ButtonItems[key];
        leftContents.Controls.Add(h3);
        //Button Description
        if (pageMenu[menuIndex].ButtonDesc.ContainsKey(key))
        {
            if (!String.IsNullOrEmpty(pageMenu[menuIndex].ButtonDesc[key]))
            {
                HtmlGenericControl pDescription = new HtmlGenericControl("p");
                pDescription.InnerText = itemCountPrefix + pageMenu[menuIndex].ButtonDesc[key];
                leftContents.Controls.Add(pDescription);
                pDesc = true;
            }
            else if (!String.IsNullOrEmpty(pageMenu[menuIndex].MediaItems[key].Path))
            {
                HtmlGenericControl pDescription = new HtmlGenericControl("p");
                pDescription.InnerText = "Path: " +
                                         pageMenu[menuIndex].MediaItems[key].Path + "\\";
                leftContents.Controls.Add(pDescription);
                pDesc = true;
            }
        }

        linkContents.Controls.Add(leftContents);

        linkbutton.Controls.Add(linkContents);
        //right
        HtmlGenericControl rightContents = new HtmlGenericControl("span");
        //Arrow
        HtmlGenericControl imgRight = new HtmlGenericControl("img");
        imgRight.ID = String.Format("imgR_{0}",key);

        // Rows without playlist entries show a right arrow, and clicks on it reach the LinkButton.
        // Rows with entries show a plus icon whose onclick calls ShowItems with the key and
        // returns false, cancelling the click's default action.
        if (items.Length.Equals(0))
        {
            imgRight.Attributes.Add("src", "images/ELSATRA-Icon-RtArrw-30x.png");
            rightContents.Controls.Add(imgRight);
            linkbutton.Controls.Add(rightContents);
        }
        else
        {
            imgRight.Attributes.Add("src", "images/ELSATRA-Icon-Plus-30x.png");
            imgRight.Attributes.Add("onclick",
                                    "ShowItems(" + String.Format("'{0}'", key) + "); return false;");
            rightContents.Controls.Add(imgRight);
            linkbutton.Controls.Add(rightContents);
        }


        // The row carries the key twice: in its li_<key> ID and in its value attribute.
        HtmlGenericControl li = new HtmlGenericControl("li");
        li.ID = "li_" + key;
        li.Attributes.Add("value", key);

        // Queue marking only runs for PLAY_MEDIA_PATH items when the page device's media type is
        // MUSIC and the selected device has a selection list. If any non-null entry has the same
        // path, the row gets class "queue". The media type comes from pageDevice while the list
        // comes from pageSelectedDevice. Short-circuiting means Global.MediaInfo is only read once
        // the first two tests pass.
        bool bNext = true;
        if (pageMenu[menuIndex].MediaItems.ContainsKey(key) &&
            pageMenu[menuIndex].MediaItems[key].Command == "PLAY_MEDIA_PATH" &&
            Global.MediaInfo[pageDevice.DeviceID].MediaType=="MUSIC" && pageMediaSelected.ContainsKey(pageSelectedDevice.DeviceID))
        {
            foreach (Global.MediaInfoType Media in pageMediaSelected[pageSelectedDevice.DeviceID])
            {
                if (Media != null && Media.Path.Equals(pageMenu[menuIndex].MediaItems[key].Path))
                {
                    if (li.Attributes["class"] == null) { li.Attributes.Add("class", "queue"); }
                    bNext = false;
                    break;
                }
            }
            if (bNext && li.Attributes["class"] != null)
            {
                li.Attributes.Remove("class");
            }
        }


        // Only rows with neither an icon nor a description reach this branch, because an icon also
        // sets pDesc.
        if (!pDesc)
        {//stretch img when no description exist,(line height = 70 / img height =30)
            li.Style.Add(HtmlTextWriterStyle.Height, "70px");
            imgRight.Style.Remove(HtmlTextWriterStyle.MarginTop);
            imgRight.Style.Add(HtmlTextWriterStyle.MarginTop, "25px");
        }

        // Rows without an icon get class "offset" on the text span.
        if (!img)
        {
            linkContents.Attributes.Add("class", "offset");
        }

        li.Controls.Add(linkbutton);
        if (items.Length > 0)
        {
            li.Controls.Add(subList);
        }
        return li;
    }

    /// <summary>
    /// Returns an img for the item's cover art from ImageHandler with type=CoverArt and size 0x0.
    /// The file name comes from CoverArtPath, or "folder.jpg" when that is empty. The Cache value
    /// is the TmdbID from the last parsed metadata, which must contain that key. When no metadata
    /// was ever parsed, a fresh random 15-character value is used, so the URL varies between
    /// renders.
    /// </summary>
    protected HtmlGenericControl GetHtmlCoverArt(int menuIndex, string key)
    {
        if (bTrace)
        {
            MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();

            Trace(String.Format("{0}(): {1} ({2})", mb.Name,
                                (pageDevice != null ? pageDevice.DeviceName : "null"),
                                (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }


        string ArtFilename = String.Empty;
        string imgsrcurl = String.Empty;
        string TmdbID;

        if (MetaDataList != null)
            TmdbID = MetaDataList["TmdbID"];
        else
            TmdbID = Generate.RandomAlphaNumeric(15);

        if(!String.IsNullOrEmpty(pageMenu[menuIndex].MediaItems[key].CoverArtPath))
            ArtFilename = Path.GetFileName(pageMenu[menuIndex].MediaItems[key].CoverArtPath);
        else
            ArtFilename = "folder.jpg";

        imgsrcurl = String.Format("ImageHandler/{0}?ButtonID={1}&Width={2}&Height={3}&type=CoverArt&Cache={4}",
                                    ArtFilename, key, 0, 0, TmdbID);
        HtmlGenericControl imgthumbnail = new HtmlGenericControl("img");
        imgthumbnail.Attributes.Add("src", imgsrcurl);
        return imgthumbnail;
    }

    /// <summary>
    /// Returns div#caMetadata with movie details parsed from the item's XmlMetaData. XmlMetaData
    /// must not be null, because Replace runs before the empty check. Parsing also replaces the
    /// shared MetaDataList field that GetHtmlCoverArt reads.
    /// </summary>
    protected HtmlGenericControl GetHtmlMetaData(int menuIndex, string key)
    {
        if (bTrace)
        {
            MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();

            Trace(String.Format("{0}(): {1} ({2})", mb.Name,
                                (pageDevice != null ? pageDevice.DeviceName : "null"),
                                (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }


        HtmlGenericControl divmdcontainer = new HtmlGenericControl("div");
        divmdcontainer.ID = "caMetadata";
        string decodedXML = pageMenu[menuIndex].MediaItems[key].XmlMetaData.Replace("&amp;", "&");

        if(!String.IsNullOrEmpty(decodedXML))
        {
            // Every key read below must be present in the parsed result, including Title, Tagline,
            // Genres, MPAA, Duration, Rating, Directors, Actors and TrailerUrl, or the indexer
            // throws KeyNotFoundException.
            MetaDataList = MetaDataXMLtoDList(decodedXML);

            HtmlGenericControl elementTitle = new HtmlGenericControl("p");
            elementTitle.InnerText = MetaDataList["Title"];
            elementTitle.Style.Add(HtmlTextWriterStyle.FontSize, "1.3em");
            elementTitle.Style.Add(HtmlTextWriterStyle.FontWeight, "800");
            elementTitle.Style.Add(HtmlTextWriterStyle.MarginTop, "10px");
            divmdcontainer.Controls.Add(elementTitle);

            HtmlGenericControl elementTagline = new HtmlGenericControl("p");
            elementTagline.Style.Add(HtmlTextWriterStyle.FontStyle, "Italic");
            elementTagline.InnerText = MetaDataList["Tagline"];
            divmdcontainer.Controls.Add(elementTagline);

            HtmlGenericControl elementGenres = new HtmlGenericControl("p");
            elementGenres.InnerText = String.Format("{0}:  {1}", "Genres", MetaDataList["Genres"]);
            divmdcontainer.Controls.Add(elementGenres);

            HtmlGenericControl elementMPAA = new HtmlGenericControl("p");
            elementMPAA.InnerText = String.Format("{0}:  {1}", "Rated", MetaDataList["MPAA"]);
            divmdcontainer.Controls.Add(elementMPAA);

            HtmlGenericControl elementDuration = new HtmlGenericControl("p");
            elementDuration.InnerText = String.Format("{0}:  {1} minutes", "Duration", MetaDataList["Duration"]);
            divmdcontainer.Controls.Add(elementDuration);

            HtmlGenericControl elementRating = new HtmlGenericControl("p");
            elementRating.InnerText = String.Format("{0}:  {1}", "User Rating", MetaDataList["Rating"]);
            divmdcontainer.Controls.Add(elementRating);

            HtmlGenericControl elementDirectors = new HtmlGenericControl("p");
            elementDirectors.InnerText = String.Format("{0}:  {1}", "Directed by", MetaDataList["Directors"]);
            divmdcontainer.Controls.Add(elementDirectors);

            HtmlGenericControl elementActors = new HtmlGenericControl("p");
            elementActors.InnerText = String.Format("{0}:  {1}", "Starring", MetaDataList["Actors"]);
            divmdcontainer.Controls.Add(elementActors);

            HtmlGenericControl elementTrailer = new HtmlGenericControl("p");
            elementTrailer.InnerText = "Trailer: ";

            LinkButton elementButton = new LinkButton();
            elementButton.ID = "lbTrailer";

            string TrailerUrl = MetaDataList["TrailerUrl"];
            // Rewrites a YouTube watch link into the /v/ form with autoplay, e.g.
            // ".../watch?v=abc" becomes ".../v/abc?autoplay=1&hd=1". The check is case-insensitive
            // but Replace matches only the lowercase "watch?v=".
            if (TrailerUrl.ToLower().Contains("youtube.com/watch?v="))
            {
                TrailerUrl = TrailerUrl.Replace("watch?v=", "v/") + "?autoplay=1&hd=1" ;

            }   
            
            // When the page's own device is also the selected device, the trailer opens
            // client-side through urlNavigate and returns false, so there is no postback.
            // Otherwise the button posts back to Trailer_Click.
            if (pageDevice.DeviceID.Equals(pageSelectedDevice.DeviceID))
            {
                elementButton.OnClientClick = String.Format("urlNavigate('{0}'); return false;", HttpUtility.JavaScriptStringEncode(TrailerUrl));
            }
            else
            {
                elementButton.Click += new EventHandler(Trailer_Click);
            }
            // LinkButton writes Text as raw HTML, so the URL is HTML-encoded here.
            elementButton.Text = HttpUtility.HtmlEncode(TrailerUrl);
            elementTrailer.Controls.Add(elementButton);
            divmdcontainer.Controls.Add(elementTrailer);

     
        }
        else
        {
            // With empty metadata only this message is shown, and MetaDataList keeps whatever
            // value it already had.
            HtmlGenericControl divUnable = new HtmlGenericControl("p");
            divUnable.Style.Add(HtmlTextWriterStyle.FontStyle, "Italic");
            divUnable.InnerText = "Unable to retrieve movie metadata.";
            divmdcontainer.Controls.Add(divUnable);
        }

        return divmdcontainer;
    }

    /// <summary>
    /// Returns ul#playButton holding one li whose LinkButton, with ID key, shows a play icon and
    /// "Play Now" and posts back to Menu_Click.
    /// </summary>
    protected HtmlGenericControl GetPlayButton(int menuIndex, string key)
    {
        if (bTrace)
        {
            MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();

            Trace(String.Format("{0}(): {1} ({2})", mb.Name,
                                (pageDevice != null ? pageDevice.DeviceName : "null"),
                                (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }


        string strTitle = pageMenu[menuIndex].ButtonDesc[key];



        HtmlGenericControl title = new HtmlGenericControl("h3");
        title.InnerText = "Play Now";

        HtmlGenericControl imgPlay = new HtmlGenericControl("img");
        imgPlay.Attributes.Add("src", "images/ELSATRA-Play-Icon-30x30.png");

        LinkButton linkbutton = new LinkButton();
        linkbutton.ID = key;
        linkbutton.Click += new EventHandler(Menu_Click);
        linkbutton.Controls.Add(imgPlay);
        linkbutton.Controls.Add(title);



        HtmlGenericControl li = new HtmlGenericControl("li");
        li.Attributes.Add("value", key);
        li.Controls.Add(linkbutton);

        HtmlGenericControl ul = new HtmlGenericControl("ul");
        ul.Attributes.Add("id", "playButton");
        ul.Controls.Add(li);

        return ul;
    }

    /// <summary>
    /// Flattens XML into element name -&gt; first text value. The reader remembers the most
    /// recently opened element, and Text or Whitespace nodes are stored under that name; the first
    /// value wins and later ones are ignored. For example,
    /// "&lt;Movie&gt;&lt;Title&gt;Up&lt;/Title&gt;&lt;Genres&gt;Animation&lt;/Genres&gt;&lt;/Movie&gt;"
    /// gives {Title: Up, Genres: Animation}. Nesting is lost, CDATA content is not stored, and
    /// malformed XML makes Read throw XmlException.
    /// </summary>
    protected Dictionary<string, string> MetaDataXMLtoDList(string strXML)
    {
        if (bTrace)
        {
            MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();

            Trace(String.Format("{0}(): {1} ({2})", mb.Name,
                                (pageDevice != null ? pageDevice.DeviceName : "null"),
                                (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }


        Dictionary<string, string> metadataList = new Dictionary<string, string>();
        using (XmlReader reader = XmlReader.Create(new StringReader(strXML)))
        {
            string name = String.Empty;
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        name = reader.Name;
                        break;
                    case XmlNodeType.Text:
                    // Whitespace counts as a value, so in indented XML the newline after an empty
                    // element such as <Tagline/> is stored as that element's value. Elements with
                    // no text or whitespace after them get no key at all.
                    case XmlNodeType.Whitespace:
                        if (!metadataList.ContainsKey(name))
                        {
                            metadataList.Add(name, reader.Value);
                        }
                        break;
                    case XmlNodeType.Attribute:
                        break;
                    case XmlNodeType.ProcessingInstruction:
                        break;
                    case XmlNodeType.Comment:
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    case XmlNodeType.EndEntity:
                        break;
                    case XmlNodeType.XmlDeclaration:
                        break;
                }
            }
        }
        return metadataList;
    }

    /// <summary>
    /// Sets up the search button and the three sort buttons for the newest menu level, and records
    /// label -&gt; command in pageMediaSort. It has two modes: playlist management, or browsing by
    /// media type.
    /// </summary>
    protected void Display_Sort_Search_Bar()
    {
        if (bTrace)
        {
            MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();

            Trace(String.Format("{0}(): {1} ({2})", mb.Name,
                                (pageDevice != null ? pageDevice.DeviceName : "null"),
                                (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }

        GenerateJSONResponse("ShowMediaSort", "True");
        lblIsMediaMenu.Text = "true";

        pageMediaSort = new Dictionary<string, string>();
        // The playlist flag is true only when the page device has a non-empty selection list.
        bool playlist = pageMediaSelected.ContainsKey(pageDevice.DeviceID) ? (pageMediaSelected[pageDevice.DeviceID].Count > 0) : false;
        Int32 i = pageMenu.Count - 1;

        // Clearing the search button's controls and attributes stops the search icon or old
        // attributes from piling up when the bar is rebuilt.
        btnMediaSort_Search.Controls.Clear();
        btnMediaSort_Search.Attributes.Clear();

        //Playlist Menu
        if (pageMenu[i].MenuType.Equals("PLAYLIST_BROWSE_MENU") && playlist != false)
        {
            btnMediaSort_Title.Text = "Playlist:";
            btnMediaSort_Search.Text = "New";
            btnMediaSort_Search.Click += new EventHandler(NewPlaylist_click);
            if (btnMediaSort_Search.Attributes["OnClientClick"] != null ||
                !String.IsNullOrEmpty(btnMediaSort_Search.OnClientClick))
            {
                btnMediaSort_Search.OnClientClick = String.Empty;
                btnMediaSort_Search.Attributes.Remove("OnClientClick");
            }

            btnMediaSort1.Text = "Share";
            btnMediaSort2.Text = "Rename";
            btnMediaSort2.OnClientClick = "javascript: return RenamePop();";
            btnMediaSort3.Text = "Delete";
            btnMediaSort3.OnClientClick = "javascript: return DeletePop();";

            pageMediaSort.Add(btnMediaSort1.Text, "PLAYLIST_SHARE");
            pageMediaSort.Add(btnMediaSort2.Text, "PLAYLIST_RENAME");
            pageMediaSort.Add(btnMediaSort3.Text, "PLAYLIST_DELETE");
        }
        else //Media type Menu
        {
            btnMediaSort_Title.Text = "Browse by:";


            HtmlGenericControl img = new HtmlGenericControl("img");
            img.Attributes.Add("src", "images/ELSATRA-Search-icon-30x.png");
            btnMediaSort_Search.Controls.Add(img);
            btnMediaSort_Search.OnClientClick = "return btnMediaSort_Search_click();";
            #region ClearOnClick
            // Clears client handlers left over from playlist mode so the sort buttons post back
            // directly.
            if (btnMediaSort1.Attributes["OnClientClick"] != null ||
                !String.IsNullOrEmpty(btnMediaSort1.OnClientClick))
            {
                btnMediaSort1.OnClientClick = String.Empty;
                btnMediaSort1.Attributes.Remove("OnClientClick");
            }
            if (btnMediaSort2.Attributes["OnClientClick"] != null ||
                !String.IsNullOrEmpty(btnMediaSort2.OnClientClick))
            {
                btnMediaSort2.OnClientClick = String.Empty;
                btnMediaSort2.Attributes.Remove("OnClientClick");
            }
            if (btnMediaSort3.Attributes["OnClientClick"] != null ||
                !String.IsNullOrEmpty(btnMediaSort3.OnClientClick))
            {
                btnMediaSort3.OnClientClick = String.Empty;
                btnMediaSort3.Attributes.Remove("OnClientClick");
            }
            #endregion

            // ToUpper makes the match case-insensitive, and Global.MediaInfo must contain the page
            // device. PICTURE, VIDEO and RECORDED_TV blank the third button and add only two
            // entries. An unmatched type leaves the button texts unchanged and the map empty.
            // Labels within each case differ, so Add never sees a duplicate key.
            switch (Global.MediaInfo[pageDevice.DeviceID].MediaType.ToUpper())
            {
                case "MOVIE":
                    btnMediaSort1.Text = "Genre";
                    btnMediaSort2.Text = "Title";
                    btnMediaSort3.Text = "Folder";
                    pageMediaSort.Add(btnMediaSort1.Text, "BROWSE_MOVIE_BY_GENRE");
                    pageMediaSort.Add(btnMediaSort2.Text, "GET_MOVIE_LIST");
                    pageMediaSort.Add(btnMediaSort3.Text, "BROWSE_MOVIE_LIST");
                    break;
                case "MUSIC":
                    btnMediaSort1.Text = "Playlist";
                    btnMediaSort2.Text = "Song";
                    btnMediaSort3.Text = "Folder";
                    pageMediaSort.Add(btnMediaSort1.Text, "LIST_PLAYLIST");
                    pageMediaSort.Add(btnMediaSort2.Text, "GET_MUSIC_LIST");
                    pageMediaSort.Add(btnMediaSort3.Text, "BROWSE_MUSIC_LIST");
                    break;
                case "PICTURE":
                    btnMediaSort1.Text = "Picture";
                    btnMediaSort2.Text = "Folder";
                    btnMediaSort3.Text = String.Empty;
                    pageMediaSort.Add(btnMediaSort1.Text, "GET_PICTURE_LIST");
                    pageMediaSort.Add(btnMediaSort2.Text, "BROWSE_PICTURE_LIST");
                    break;
                case "VIDEO":
                    btnMediaSort1.Text = "Video";
                    btnMediaSort2.Text = "Folder";
                    btnMediaSort3.Text = String.Empty;
                    pageMediaSort.Add(btnMediaSort1.Text, "GET_VIDEO_LIST");
                    pageMediaSort.Add(btnMediaSort2.Text, "BROWSE_VIDEO_LIST");
                    break;
                case "RECORDED_TV":
                    btnMediaSort1.Text = "Recording";
                    btnMediaSort2.Text = "Folder";
                    btnMediaSort3.Text = String.Empty;
                    pageMediaSort.Add(btnMediaSort1.Text, "GET_RECORDED_TV_LIST");
                    pageMediaSort.Add(btnMediaSort2.Text, "BROWSE_RECORDED_TV_LIST");
                    break;
            }
        }
        // Session gets a separate copy of the map, so later changes to pageMediaSort do not alter
        // it.
        Session["MediaSort"] = new Dictionary<string, string>(pageMediaSort);
    }

    /// <summary>
    /// Replaces the content area with a header and a two-column list of the selected device's
    /// properties. Each property adds two li elements to ul#double: the label right-aligned, then
    /// the value left-aligned. It then records the view as a new menu level.
    /// </summary>
    protected void Display_Device_Info()
    {
        if (bTrace)
        {
            MethodBase mb = System.Reflection.MethodBase.GetCurrentMethod();

            Trace(String.Format("{0}(): {1} ({2})", mb.Name,
                                (pageDevice != null ? pageDevice.DeviceName : "null"),
                                (pageDevice != null ? pageDevice.DeviceID.ToString() : "null")));
        }


        contentArea.Controls.Clear();
        Dictionary<string, string> vars = new Dictionary<string, string>();
        vars.Add("Device ID:", pageSelectedDevice.DeviceID.ToString());
        vars.Add("Device Name:", pageSelectedDevice.DeviceName);
        vars.Add("Device Friendly Name:", pageSelectedDevice.DeviceFriendlyName);
        vars.Add("Device Type:", pageSelectedDevice.DeviceType);
        vars.Add("Device Description:", pageSelectedDevice.DeviceDescription);
        vars.Add("Device Location:", pageSelectedDevice.DeviceLocation);
        vars.Add("Device IP:", pageSelectedDevice.DeviceIP);


        CreateMediaContentHeader("Device Information", pageSelectedDevice.DeviceName);

        HtmlGenericControl container = new HtmlGenericControl("div");
        container.Attributes.Add("class", "contentFull bg-ELSATRA-darkgray");

        HtmlGenericControl settingsList = new HtmlGenericControl("div");
        settingsList.Attributes.Add("class", "listItems");
        HtmlGenericControl contentsList = new HtmlGenericControl("ul");
        contentsList.ID = "double";


        foreach (KeyValuePair<string, string> setting in vars)
        {
            HtmlGenericControl li = new HtmlGenericControl("li");
            li.Style.Add(HtmlTextWriterStyle.Height, "30px");
            li.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
            HtmlGenericControl H3 = new HtmlGenericControl("h3");
            H3.Style.Add(HtmlTextWriterStyle.Padding, "5px 10%");
            H3.InnerText = setting.Key;
            li.Controls.Add(H3);
            contentsList.Controls.Add(li);

            li = new HtmlGenericControl("li");
            li.Style.Add(HtmlTextWriterStyle.TextAlign, "left");
            H3 = new HtmlGenericControl("h3");
            H3.Style.Add(HtmlTextWriterStyle.Padding, "5px 10%");
            H3.InnerText = setting.Value;
            li.Controls.Add(H3);
            contentsList.Controls.Add(li);
        }

        settingsList.Controls.Add(contentsList);
        container.Controls.Add(settingsList);
        contentArea.Controls.Add(container);

        // Pushing a DEVICE_INFO level makes this view the newest level, which code reading
        // pageMenu[Count - 1] will see. The session stores a copy of the list before
        // UpdatePageItems runs.
        Global.MenuItem deviceInfo = new Global.MenuItem();
        deviceInfo.MenuType = "DEVICE_INFO";
        pageMenu.Add(deviceInfo);
        Session["Menu"] = new List<Global.MenuItem>(pageMenu);
        UpdatePageItems();
    }
}
