namespace EHR.DataService
{
    /// <summary>
    /// How a record was taken in. The survey saves are entered by hand (ThuCong) and pass it on as
    /// the NguonEHR of the same number: EHR, the number (0) a hand-entered record is stored with.
    /// </summary>
    public enum NguonTiepNhan
    {
        ThuCong = 0,
    }
}
