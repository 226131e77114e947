using System;
using System.Web.Caching;

public partial class content_mobile_SpeedDetect : System.Web.UI.Page
{
    /// <summary>
    /// Page_Load event handler for this page
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
       Response.ContentType = "text/plain";
       Response.Clear();
       Response.BufferOutput = true;

       Session["ConnectionSpeed"] = CalculateSpeed();
       Response.End();
 }
    private int CalculateSpeed()
    {
        // Size of the filler in KB. The byte count (sizeKB*1024) and the bit count in the result
        // both derive from it.
        int sizeKB = 1024*2; //KB
        string data = "\n";
        string target = data;
        //Increase file size to get accurate reading for faster networks
        for (int i = (((sizeKB*1024) / data.Length)), j = data.Length; j < i; j += j)
            target = target + target;

        // The first flush sends headers and this newline before timing starts, so the timed
        // interval covers only the filler.
        Response.Write("\n");

        //Flushing whatever is in the Outgoing StreamBuffer
        Response.Flush();
        Response.Write(target);

        DateTime start = System.DateTime.Now;
        //Waiting for the Client to fully download!
        Response.Flush();

        DateTime end = System.DateTime.Now;


        TimeSpan difference = end - start;
        // For example, 2048 KB is 16,777,216 bits; delivered in 0.5 s, that gives 33,554,432 bits
        // per second.
        // A flush within the clock's resolution (no time measured) counts as the fastest speed.
        int converted = (int)Math.Min(int.MaxValue, (sizeKB * 1024 * 8) / difference.TotalSeconds);
        return converted;
    }
}
