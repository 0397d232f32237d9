/*
 * Records the unscaled time of every frame in fixed blocks of 10000 floats and summarises them on
 * demand. Update must run once per frame, and GetStats flattens all blocks and sorts them to read
 * the average, the extremes and the 5th and 95th percentiles.
 */
using System.Collections.Generic;
using UnityEngine;

public class BotFPSCounter
{
  private const int FRAME_CACHE_SIZE = 10000;
  private readonly List<float[]> allCaches = new List<float[]>();
  private float[] currentCache;
  private int currentCacheIndex;

  public BotFPSCounter()
  {
    AddCache();
  }

  void AddCache()
  {
    currentCache = new float[ FRAME_CACHE_SIZE ];
    allCaches.Add( currentCache );
    currentCacheIndex = 0;
  }

  public void Update()
  {

    // A full block is kept and a new one started, so no sample is overwritten.
    if( currentCacheIndex == FRAME_CACHE_SIZE ) AddCache();

    currentCache[ currentCacheIndex ] = Time.unscaledDeltaTime;
    currentCacheIndex += 1;
  }

  public Stats GetStats()
  {
    var allFrames = new List<float>( FRAME_CACHE_SIZE * allCaches.Count );

    int frame = 0;

    // Walks every full block, then the last block only up to currentCacheIndex; for example, after
    // 10003 updates it reads 10000 samples from block 0 and 3 from block 1.
    for( int cacheIdx = 0; cacheIdx < allCaches.Count - 1 || (cacheIdx == allCaches.Count - 1 && frame % FRAME_CACHE_SIZE < currentCacheIndex); )
    {
      allFrames.Add( allCaches[ cacheIdx ][ frame % FRAME_CACHE_SIZE ] );
      frame += 1;

      if( frame % FRAME_CACHE_SIZE == 0 ) cacheIdx += 1;
    }

    allFrames.Sort();

    // Indices truncate, so 250 frames give 12 and 237. With no frames recorded the list is empty
    // and the lookup throws.
    var fiveTh = allFrames.Count * 5 / 100;
    var ninetyFiveTh = allFrames.Count * 95 / 100;

    var p5 = allFrames[ fiveTh ];
    var p95 = allFrames[ ninetyFiveTh ];

    float min = float.MaxValue;
    float max = float.MinValue;
    decimal sum = 0;

    foreach( var frameTime in allFrames )
    {
      if( frameTime < min ) min = frameTime;
      if( frameTime > max ) max = frameTime;
      sum += (decimal)frameTime;
    }

    var average = (float)( sum / allFrames.Count );
    return new Stats( average, max, min, p5, p95 );
  }

  public class Stats
  {
    public readonly float Avg;
    public readonly float Max;
    public readonly float Min;
    public readonly float P5;
    public readonly float P95;
    public Stats( float avg, float max, float min, float p5, float p95 )
    {
      Avg = avg;
      Max = max;
      Min = min;
      P5 = p5;
      P95 = p95;
    }

    public override string ToString()
    {
      return string.Format("Avg: {0:0.000} Min: {1:0.000} Max: {2:0.000} P5: {3:0.000} P95: {4:0.000}", Avg, Min, Max, P5, P95);
    }
  }
}
