/*
 * Counts values into 50 fixed bins whose range grows as values arrive, and draws the counts as a
 * bar chart. The first value and its count are held aside until a different value comes in, so
 * until then the bins stay empty. The second distinct value sets the range and the bin width.
 * Later values outside the bins trigger a rescale that widens the bins by a whole factor and moves
 * the old counts across.
 */
using System;
using System.Drawing;

namespace TestStepLib
{
	public class Histogram
	{
		private const int mNumBins = 50;
		private int[] mBinCounts = new int[mNumBins];
		private int mLargestHitCount;
		private double mGlobalMin = Double.MaxValue;
		private double mGlobalMax = Double.MinValue;
		private double mFirstBinStart;
		private double mBinWidth;
		private double mFirstValue;
		private int mFirstValueCount;
		private bool mHasFirstValue;
		private bool mHasSecondValue;

		public Histogram()
		{
			Clear();
		}

		public void Clear()
		{
			Array.Clear(mBinCounts, 0, mBinCounts.Length);
			mFirstBinStart = 0;
			mBinWidth = 0;
			mGlobalMin = Double.MaxValue;
			mGlobalMax = Double.MinValue;
			mHasFirstValue = false;
			mHasSecondValue = false;
			mFirstValue = 0;
			mFirstValueCount = 0;
			mLargestHitCount = 0;
		}

		public void AddValue(double Value, int Count)
		{
			if (!mHasFirstValue)
			{
				mFirstValue = Value;
				mFirstValueCount += Count;
				mHasFirstValue = true;
				return;
			}

			if (!mHasSecondValue)
			{
				if (mFirstValue == Value)
				{
					mFirstValueCount += Count;
					return;
				}
				else
					mHasSecondValue = true;
			}

			// Runs once, on the second distinct value: it sets the range from the two values,
			// picks the bin width, and moves the held count of the first value into its bin before
			// the current value is added below.
			if (mBinWidth == 0)
			{
				mGlobalMax = Math.Max(mFirstValue, Value);
				mGlobalMin = Math.Min(mFirstValue, Value);
				mLargestHitCount = Math.Max(mFirstValueCount, Count);
				mRescaleBins(Value);
				mBinCounts[(int)((mFirstValue - mFirstBinStart) / mBinWidth)] += mFirstValueCount;
			}

			int binNumber = (int)((Value - mFirstBinStart) / mBinWidth);
			if (binNumber < 0 || binNumber >= mNumBins)
			{
				mRescaleBins(Value);
				binNumber = (int)((Value - mFirstBinStart) / mBinWidth);
			}
			mBinCounts[binNumber] += Count;
			mLargestHitCount = Math.Max(mLargestHitCount, mBinCounts[binNumber]);
		}

		public void AddValue(double Value)
		{
			AddValue(Value, 1);
		}

		private void mRescaleBins(double NewValue)
		{
			double origWidth = mGlobalMax - mGlobalMin;
			mGlobalMax = Math.Max(mGlobalMax, NewValue);
			mGlobalMin = Math.Min(mGlobalMin, NewValue);
			double newWidth = mGlobalMax - mGlobalMin;
			if (mBinWidth == 0)
			{
				// The span takes up the middle 1/1.2 of the bins: values 0 and 10 give width 12/50
				// = 0.24 and start -1, so 0 lands in bin 4 and 10 in bin 45.
				mBinWidth = newWidth * 1.2 / mNumBins;
				mFirstBinStart = mGlobalMin - 0.10 * newWidth;
			}
			else
			{
				// Widens bins by a whole factor: a range of 0..10 meeting 20 gives ceil(20*1.2/10)
				// = 3, width 0.72, total 36, start 0 - (36-20)/2 = -8, so 20 lands in bin 38.
				int stepSize = (int)Math.Ceiling(newWidth * 1.2 / origWidth);
				double oldStart = mFirstBinStart;
				double oldBinWidth = mBinWidth;
				mBinWidth *= stepSize;
				double histWidth = mBinWidth * mNumBins;
				mFirstBinStart = mGlobalMin - (histWidth - newWidth) / 2;
				int[] oldCounts = (int[])mBinCounts.Clone();
				Array.Clear(mBinCounts, 0, mBinCounts.Length);
				for (int i = 0; i < mNumBins; i++)
				{
					// Each old bin moves whole to the new bin holding its centre, clamped to the
					// first or last bin.
					int newBin = (int)((oldStart + (i + 0.5) * oldBinWidth - mFirstBinStart) / mBinWidth);
					newBin = Math.Max(0, Math.Min(mNumBins - 1, newBin));
					mBinCounts[newBin] += oldCounts[i];
				}
			}
		}

		public Bitmap GetHistBitmap(int width, int height)
		{
			Bitmap image = new Bitmap(width, height);
			Graphics g = Graphics.FromImage(image);
			Pen p = new Pen(Color.FromArgb(60, Color.LimeGreen), 1);
			int marginWidth = (int)(width * 0.1);
			// For a 500 by 300 image: left margin 50, bar width 8 (truncated), baseline at y 270,
			// tallest bar 240 pixels, each bar scaled by its count over the largest count.
			float barWidth = (int)((0.8 * width) / mNumBins);
			int marginHeight = (int)(height * 0.9);
			int graphWidth = (int)(0.8 * height);
			g.Clear(Color.White);
			// Loop to create the graph
			for (int i = 0; i < mNumBins; i++)
			{
				int position = (int)(i * barWidth + marginWidth);
				double pctHeight = (double)mBinCounts[i] / mLargestHitCount;
				g.DrawRectangle(p, position, (float)(marginHeight - graphWidth * pctHeight),
					barWidth, (float)(graphWidth * pctHeight));
			}

			g.Dispose();
			p.Dispose();
			return image;
		}

	}
}
