/*
 * Shared sentinel objects meaning "none": a drink article group, a global article, a CAN node and
 * a signaling valve output, each built with id -1.
 */
using ObsaTra.Model.Data;

namespace ObsaTra.Model
{
    public static class SysPlaceholder
	{
		public static readonly DrinkArticleGroup NoDrinkArticleGroup = new DrinkArticleGroup(-1);

		public static readonly GlobalArticle NoGlobalArticle = new GlobalArticle(-1);

		public static readonly CanNode NoCanNode = new CanNode((short)-1);

		public static readonly Valve NoSignalOutput = new Valve((short)-1, -1)
		{
			Type = ValveTypeEnum.SIGNALING_OUTPUT,
			Name = Ausgabetexte.NotSet
		};
	}
}
