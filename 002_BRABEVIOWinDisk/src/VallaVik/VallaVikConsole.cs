/*
 * Entry point that passes the command-line arguments to a new VallaVikRunner.
 */
namespace VallaVik
{
	public class VallaVikConsole
	{
		public static void Main(string[] args)
		{
			VallaVikRunner runner = new VallaVikRunner();

			runner.Run(args);
		}
	}
}
