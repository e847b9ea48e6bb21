namespace RalroTra
{
	/// <summary>
	/// Summary description for IUserMessage.
	/// </summary>
	public interface IUserMessage
	{
    bool BeepOnUserPrompt { get; } 
		void Beep();
	};
}
