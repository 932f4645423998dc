/// <summary>
/// Ids of the wind instruments, passed where an instrument id is expected.
/// </summary>
public static class MelvotraInstruments
{
	public const int Trumpet = InstrumentDataConverter.TrumpetID;
	public const int Flute = InstrumentDataConverter.FluteID;
	public const int Saxophone = InstrumentDataConverter.SaxophoneID;
	public const int Clarinet = InstrumentDataConverter.ClarinetID;
	public const int Recorder = InstrumentDataConverter.RecorderID;
	public const int Oboe = InstrumentDataConverter.OboeID;
}
