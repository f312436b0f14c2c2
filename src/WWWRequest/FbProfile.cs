namespace net.priririx.words.WWWRequest
{
    /// <summary>
    /// A Facebook player's profile: the same fields as the VK one, with the id read as FbId.
    /// </summary>
    public class FbProfile : VkProfile
    {
        public string FbId
        {
            get { return VkId; }
            set { VkId = value; }
        }
    }
}
