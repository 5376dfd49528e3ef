/*
 * Decides which armor set cells the list shows. Each subclass accepts or rejects a cell from its
 * ArmorSet data, and Filter builds a new list of the accepted cells, so the caller's input list is
 * left as it was.
 */
using System.Collections.Generic;
using System.Linq;

//
// Filters for the armor collections list
//
public abstract class ArmorCollectionsFilter
{
	public abstract bool Accept(ArmorCollectionsCell p_cell);

	public virtual List<ArmorCollectionsCell> Filter(List<ArmorCollectionsCell> p_cells)
	{
		return p_cells.
			Where(cell => { return Accept(cell); }).ToList();
	}

	public class ElementSets : ArmorCollectionsFilter
	{
		private Element.Type m_element;

		public ElementSets(Element.Type p_element)
		{
			m_element = p_element;
		}

		public override bool Accept(ArmorCollectionsCell p_cell)
		{
			return p_cell.data.elementType == m_element;
		}
	}

	public class NewSets : ArmorCollectionsFilter
	{
		public override bool Accept(ArmorCollectionsCell p_cell)
		{
			return p_cell.data.isNew;
		}
	}

	public class CompletedSets : ArmorCollectionsFilter
	{
		public override bool Accept(ArmorCollectionsCell p_cell)
		{
			return p_cell.data.isCompleted;
		}
	}

	public class AllSets : ArmorCollectionsFilter
	{
		/// <summary>
		/// Skips the per-cell test and returns a plain copy of the input list.
		/// </summary>
		public override List<ArmorCollectionsCell> Filter(List<ArmorCollectionsCell> p_cells)
		{
			return p_cells.ToList();
		}

		public override bool Accept(ArmorCollectionsCell p_cell)
		{
			return true;
		}
	}
}
