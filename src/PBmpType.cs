namespace PostPros
{
    ///<summary>
    ///The different types of PBmp tiles created by the game.
    ///MonoChannel - A single channel (IE normal maps).
    ///MultiChannel - Supports multi channel (IE Diffuse textures).
    ///</summary>
    public enum PBmpType
    {
        /// <summary>
        /// Stored as zero, which is also the default value of this enum.
        /// </summary>
        MonoChannel = 0x00000000,
        MultiChannel= 0x00000001
    };
}
