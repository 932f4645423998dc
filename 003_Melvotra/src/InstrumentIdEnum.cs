/// <summary>
/// Instrument ids compared by IconsManagerBehaviour. SAX_NEW is no listed instrument, so it
/// borrows the guitar icon.
/// </summary>
public enum InstrumentIdEnum
{
	SAX_NEW = -1,
	GUITAR = InstrumentDataConverter.GuitarID
}
