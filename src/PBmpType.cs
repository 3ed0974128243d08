namespace PostPros
{
    ///<summary>
    ///The channel layouts a PBitmap can hold.
    ///MonoChannel - A single channel (one grey value a pixel).
    ///MultiChannel - R, G, B and A channels (one colour a pixel).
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
