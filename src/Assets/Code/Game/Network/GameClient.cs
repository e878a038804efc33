/*
 * Contract for a game connection: OnMessage delivers incoming messages, and either Send overload
 * sends one.
 */
using ServiceMessages;

public interface GameClient
{
	event MessageHandler OnMessage;

	void Disconnect();

	void Send(string type, params object[] parameters);

	void Send(Message m);
}
