/*
 * Keeps a list of card ids, 0 to 53 for a dealer deck, and lets callers deal from the front, add
 * to the back, remove chosen ids, shuffle and sort. Initialize must run first, since it creates
 * the list. Sorting and SmallestCard read ranks from CardsValue, so its tables must already be
 * built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class Deck : MonoBehaviour
{
	public bool isDealerDeck;
	[SerializeField]
	private List<int> Cards;

	private void Awake()
	{
	}

	public void Initialize()
	{
		Cards = new List<int>();

		if (isDealerDeck)
		{
			MakeFullDeck();
		}
	}

	 public bool HasCards
	{ get { return Cards != null && Cards.Count > 0; } }

	public IEnumerable<int> GetCards()
	{
		foreach (int i in Cards)
		{
			yield return i;
		}
	}

	public int GetCard(int index)
	{
		return Cards[index];
	}

	/// <summary>
	/// Returns the live list, so any change the caller makes changes the deck.
	/// </summary>
	public List<int> GetAllCards()
	{
		return Cards;
	}

	public void MakeFullDeck()
	{
		for (int i = 0; i < 54; i++)
		{
			Cards.Add(i);
		}
		Shuffle();
	}

	public void MakeDeck(int _deckSize)
	{
		for (int i = 0; i < _deckSize; i++)
		{
			Cards.Add(i);
		}
	}

	/// <summary>
	/// Removes the first match of each id; ids not in the deck are ignored.
	/// </summary>
	public void PopOut(List<int> _cards)
	{
		for (int i = 0; i < _cards.Count; i++)
		{
			Cards.Remove(_cards[i]);
		}
	}

	public void EmptyDeck()
	{
		Cards.Clear();
	}

	/// <summary>
	/// Deals from index 0 and returns -1 when empty.
	/// </summary>
	public int PopOut()
	{
		if (Cards.Count > 0)
		{
			int _top = Cards[0];
			Cards.RemoveAt(0);
			return _top;
		}
		else
		{
			Debug.Log("[Excption]: Deck is Empty");
			return -1;
		}
	}
	public void PushIn(int _card)
	{
		Cards.Add(_card);
	}

	public void Shuffle()
	{
		System.Random rnd = new System.Random(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
		// Tags each card with a random key and orders by it, building a new shuffled list.
		Cards = Cards.Select(item => new
		{
			item = item,
			order = rnd.Next()
		}).OrderBy(x => x.order).Select(x => x.item).ToList();
	}

	private void Swap(int indexOne, int indexTwo)
	{
		int tmp = Cards[indexOne];
		Cards[indexOne] = Cards[indexTwo];
		Cards[indexTwo] = tmp;
	}

	private void BubbleSort()
	{
		try
		{
			int tmp = 0;
			for (int i = 0; i < Cards.Count; i++)
			{
				for (int j = 0; j < (Cards.Count - 1); j++)
				{
					// Swaps when the left card ranks lower, so the deck ends highest rank first.
					if (CardsValue.GetValueOfCard(Cards[j]) < CardsValue.GetValueOfCard(Cards[j + 1]))
					{
						tmp = Cards[j + 1];
						Cards[j + 1] = Cards[j];
						Cards[j] = tmp;
					}
				}
			}
		}
		catch (System.Exception)
		{
			GlobalExceptionCatcher.instance.DeckExceptionCaught();
		}
	}

	public void SortDeck()
	{
		BubbleSort();
	}
	public int SmallestCard()
	{
		int smallestValue = CardsValue.GetValueOfCard(Cards[0]);
		int card = Cards[0];
		for (int i = 0; i < Cards.Count; i++)
		{
			// With >=, later cards win ties, so the last of equal lowest ranks is returned; an
			// empty deck throws at Cards[0].
			if (smallestValue >= CardsValue.GetValueOfCard(Cards[i]))
			{
				smallestValue = CardsValue.GetValueOfCard(Cards[i]);
				card = Cards[i];
			}
		}
		return card;
	}
}
