/*
 * Callback interface that receives an SKEvents value on list update.
 */
using System;

namespace ObneTro.Miverel.Obsolete
{

    public interface ISkEventListUpdateListener
	{
		void ListUpdated(SKEvents skEvents);
    }
}
