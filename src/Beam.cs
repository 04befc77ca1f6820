/*
 * Models one straight segment of a light beam on a board whose tiles run 0 to 11 on both axes, and
 * the tree of segments it spawns at mirrors and prisms. The constructor walks from the start tile
 * in one direction, lights each tile through the board and adds the result to the caller's
 * killCount. Non-test beams also get a stretched beam sprite and a corner sprite, and full beams
 * get drifting sparkles. CreateChildren branches at the end tile and builds the subtree
 * recursively. Refresh retraces after board changes, Update animates the tree each frame, and
 * Destroy removes sprites and darkens tiles.
 */
namespace PrismaticXNA
{
    using System;
    using FlatRedBall;
    using FlatRedBall.Graphics;
    using Microsoft.Xna.Framework.Graphics;
    using PrismaticXNA.Screens;

    /// <summary>
    /// Each beam owns its two sprites, its sparkles and up to three child beams. Destroy and
    /// DestroyChildren remove those sprites from the SpriteManager, so a beam dropped without them
    /// leaves its sprites on screen.
    /// </summary>
    public class Beam  
    {
        /// <summary>
        /// Capacity of the sparkles array. Only the first numSparkles entries are created and used,
        /// one per tile in the start..end span, so a span can hold at most 12 on this board.
        /// </summary>
        private const int MAX_SPARKLES = 120;
        private const float SPARKLE_VELOCITY = 0.25f;
        private const int SPARKLE_LENGTH = 0;
        private const int PULSE_SIZE = 12 * STRETCH_FACTOR;
        /// <summary>
        /// Tiles covered by one repeat of the beam texture. RepositionSprites sets the bottom
        /// texture coordinate to tiles divided by this, so a 10-tile span gives 2.0 and, with Wrap
        /// addressing, the image repeats twice along the beam.
        /// </summary>
        private const int STRETCH_FACTOR = 5;
        /// <summary>
        /// Indexed by (int)BeamType in the constructor, so any beam that gets sprites must have a
        /// type value of 0 or 1.
        /// </summary>
        private static Texture2D[] BeamTexture = new Texture2D[2];
        private static Texture2D[] CornerTexture = new Texture2D[2];
        private static Texture2D SparkleTexture;

        /// <summary>
        /// Drives behaviour throughout. FullBeam stops at monster tiles, starts their death,
        /// darkens tiles on teardown and owns sparkles. Other types pass through monster tiles.
        /// TestBeam only traces and gets no sprites.
        /// </summary>
        public BeamType mType;

        /// <summary>
        /// Tile the beam leaves from. For a child this is the parent's end tile. The constructor
        /// never lights it and lights only the tiles after it.
        /// </summary>
        public IntPoint start;

        /// <summary>
        /// Last tile reached, inclusive: the first tile that blocks the walk, or the edge tile. It
        /// equals start when the beam begins on the edge it is heading toward.
        /// </summary>
        public IntPoint end;

        public DirectionType direction;

        /// <summary>
        /// Direction of the parent beam, passed as prev by CreateChild.
        /// </summary>
        public DirectionType prevDirection;

        /// <summary>
        /// Turn taken at a mirror, set by CreateChildren. It stays NODIR for prisms and plain ends,
        /// which makes RepositionSprites hide the corner sprite.
        /// </summary>
        public DirectionType nextDirection;

        public Sparkle[] sparkles;

        /// <summary>
        /// Count of live sparkles, equal to the inclusive tile span. For example, start row 5 to
        /// end row 2 gives 4. It stays 0 for non-full beams, so the sparkle loops in Destroy and
        /// Update do nothing for them.
        /// </summary>
        public int numSparkles;

        /// <summary>
        /// Three slots. A mirror fills only slot 0, and a prism fills all three. A slot stays null
        /// when CreateChild refuses that beam.
        /// </summary>
        public Beam[] children;

        /// <summary>
        /// Accumulates elapsed time in Update and is kept below 160 by subtracting 160 when
        /// reached.
        /// </summary>
        public float drawOffset;
        private Sprite mBeamSprite;
        private Sprite mCornerSprite;
        private Layer mLayer;

        /// <summary>
        /// Loads the shared textures once into the Global content manager before the first Beam is
        /// used. All instances read the same arrays.
        /// </summary>
        static Beam()
        {
            BeamTexture[0] = FlatRedBallServices.Load<Texture2D>
                (@"Content/Images/longlightbeamnarrow", "Global");
            BeamTexture[1] = FlatRedBallServices.Load<Texture2D>
                (@"Content/Images/longlightbeam", "Global");
            CornerTexture[0] = FlatRedBallServices.Load<Texture2D>
                (@"Content/Images/lightbeamnarrowreflected", "Global");
            CornerTexture[1] = FlatRedBallServices.Load<Texture2D>
                (@"Content/Images/lightbeamreflected", "Global");
            SparkleTexture = FlatRedBallServices.Load<Texture2D>
                (@"Content/Images/sparkfx", "Global");
        }

        /// <summary>
        /// Tracing happens during construction. The walk lights tiles and starts monster deaths at
        /// once, so creating a beam changes the board and adds to killCount through the ref
        /// parameter. Children are not built here; CreateChildren does that afterward, and depth is
        /// handed to EnlightenTile unchanged.
        /// </summary>
        public Beam(BeamType type, int startX, int startY, DirectionType prev, 
                    DirectionType dir, Board board, int depth, ref int killCount, Layer layer)
        {
            mLayer = layer;
            mType = type;
            start.mX = startX;
            start.mY = startY;
            // end begins at start, so a beam that cannot move keeps a zero-length walk and later
            // gets one sparkle.
            end.mX = startX;
            end.mY = startY;
            drawOffset = 0.0f;

            prevDirection = prev;
            direction = dir;
            // No turn is known yet. CreateChildren sets this when the end tile is a mirror.
            nextDirection = DirectionType.NODIR;

            // children initialization
            children = new Beam[3];
            for (int i = 0; i < 3; i++)
            {
                children[i] = null;
            }

            // Each case first takes one step and lights that tile whatever it holds. It then keeps
            // stepping while the current tile is empty, or is a monster and this is not a full
            // beam, and the edge is not reached. Example heading north from row 5 with a mirror at
            // row 2: rows 4, 3 and 2 are lit, and end.mY stops at 2.
            switch (direction)
            {
                case DirectionType.NORTH:
                    // On the top row nothing is traced, and end stays equal to start.
                    if (start.mY != 0)
                    {
                        end.mY = start.mY - 1;
                        killCount += board.EnlightenTile(end.mX, end.mY, direction, depth);
                        // A full beam reaching a monster starts its death. The loop below then
                        // stops on that tile because a monster is not NONE for a full beam.
                        if (mType == BeamType.FullBeam && board.GetTileType(end.mX, end.mY) == TileType.MONSTER)
                        {
                            board.BeginMonsterDeath(end.mX, end.mY);
                        }

                        // The condition tests the tile already stepped onto, so the blocking tile
                        // itself is lit and becomes end. The y > 0 bound stops the walk on the top
                        // row even if that row is empty.
                        while (((board.GetTileType(end.mX, end.mY) == TileType.NONE) || ((mType != BeamType.FullBeam) && (board.GetTileType(end.mX, end.mY) == TileType.MONSTER))) && (end.mY > 0))
                        {
                            end.mY--;
                            killCount += board.EnlightenTile(end.mX, end.mY, direction, depth);
                            if (mType == BeamType.FullBeam && board.GetTileType(end.mX, end.mY) == TileType.MONSTER)
                            {
                                board.BeginMonsterDeath(end.mX, end.mY);
                            }
                        }
                    }
                    break;
                case DirectionType.SOUTH:
                    // Row 11 is the bottom edge. South, east and west follow the north case, each
                    // checked against its own edge.
                    if (start.mY != 11)
                    {
                        end.mY = startY + 1;
                        killCount += board.EnlightenTile(end.mX, end.mY, direction, depth);
                        if (mType == BeamType.FullBeam && board.GetTileType(end.mX, end.mY) == TileType.MONSTER)
                        {
                            board.BeginMonsterDeath(end.mX, end.mY);
                        }

                        // Stops on row 11 at the latest. The blocking or edge tile has already
                        // been lit and monster-checked inside the loop body.
                        while (((board.GetTileType(end.mX, end.mY) == TileType.NONE) || ((mType != BeamType.FullBeam) && (board.GetTileType(end.mX, end.mY) == TileType.MONSTER))) && (end.mY < 11))
                        {
                            end.mY++;
                            killCount += board.EnlightenTile(end.mX, end.mY, direction, depth);
                            if (mType == BeamType.FullBeam && board.GetTileType(end.mX, end.mY) == TileType.MONSTER)
                            {
                                board.BeginMonsterDeath(end.mX, end.mY);
                            }
                        }
                    }
                    break;
                case DirectionType.EAST:
                    if (start.mX != 11)
                    {
                        end.mX = startX + 1;
                        killCount += board.EnlightenTile(end.mX, end.mY, direction, depth);
                        if (mType == BeamType.FullBeam && board.GetTileType(end.mX, end.mY) == TileType.MONSTER)
                        {
                            board.BeginMonsterDeath(end.mX, end.mY);
                        }

                        while (((board.GetTileType(end.mX, end.mY) == TileType.NONE) || ((mType != BeamType.FullBeam) && (board.GetTileType(end.mX, end.mY) == TileType.MONSTER))) && (end.mX < 11))
                        {
                            end.mX++;
                            killCount += board.EnlightenTile(end.mX, end.mY, direction, depth);
                            if (mType == BeamType.FullBeam && board.GetTileType(end.mX, end.mY) == TileType.MONSTER)
                            {
                                board.BeginMonsterDeath(end.mX, end.mY);
                            }
                        }
                    }
                    break;
                case DirectionType.WEST:
                    if (startX != 0)
                    {
                        end.mX = startX - 1;
                        killCount += board.EnlightenTile(end.mX, end.mY, direction, depth);
                        if (mType == BeamType.FullBeam && board.GetTileType(end.mX, end.mY) == TileType.MONSTER)
                        {
                            board.BeginMonsterDeath(end.mX, end.mY);
                        }

                        while (((board.GetTileType(end.mX, end.mY) == TileType.NONE) || ((mType != BeamType.FullBeam) && (board.GetTileType(end.mX, end.mY) == TileType.MONSTER))) && (end.mX > 0))
                        {
                            end.mX--;
                            killCount += board.EnlightenTile(end.mX, end.mY, direction, depth);
                            if (mType == BeamType.FullBeam && board.GetTileType(end.mX, end.mY) == TileType.MONSTER)
                            {
                                board.BeginMonsterDeath(end.mX, end.mY);
                            }
                        }
                    }
                    break;
            }

            // Test beams only trace and light the board, and no sprites are made for them.
            if (mType != BeamType.TestBeam)
            {
                // Wrap addressing lets texture coordinates beyond 1 repeat the image along the
                // beam. FlatRedBall scales are half extents, so half the texture width draws the
                // sprite at the texture's pixel width.
                mBeamSprite = SpriteManager.AddSprite(BeamTexture[(int)type], mLayer);
                mBeamSprite.TextureAddressMode = Microsoft.Xna.Framework.Graphics.TextureAddressMode.Wrap;
                mBeamSprite.ScaleX = mBeamSprite.Texture.Width / 2.0f;

                mCornerSprite = SpriteManager.AddSprite(CornerTexture[(int)type], mLayer);
                mCornerSprite.ScaleX = mCornerSprite.Texture.Width / 2.0f;
                // The corner sprite is sized to its texture's pixel dimensions in the same way.
                mCornerSprite.ScaleY = mCornerSprite.Texture.Height / 2.0f;

                // Places both sprites for the traced span. nextDirection is still NODIR here, so
                // the corner stays hidden until CreateChildren sets a turn and repositions again.
                RepositionSprites();
            }

            if (mType == BeamType.FullBeam)       // sparkle initialization
            {
                switch (direction)
                {
                    case DirectionType.NORTH:
                    case DirectionType.SOUTH:
                        // One sparkle per tile, both ends included. For example, start column 3 to
                        // end column 8 gives 6.
                        numSparkles = Math.Abs(end.mY - start.mY) + 1;
                        break;
                    case DirectionType.EAST:
                    case DirectionType.WEST:
                        numSparkles = Math.Abs(end.mX - start.mX) + 1;
                        break;
                }
                // The array always has MAX_SPARKLES slots, so Refresh can raise numSparkles in
                // place without reallocating.
                sparkles = new Sparkle[MAX_SPARKLES];
                for (int i = 0; i < numSparkles; i++)
                {
                    // Each sparkle is a particle sprite that plays a backwards animation chain
                    // built from SparkleTexture. It is moved onto the beam's layer so it draws
                    // with the beam.
                    Sprite p = SpriteManager.AddParticleSprite((Texture2D) null);
                    p.SetAnimationChain(StaticStuff.CreateBackwardsAnimationChain(SparkleTexture, Sparkle.NumFrames, 20));
                    sparkles[i] = new Sparkle(p);
                    SpriteManager.AddToLayer(sparkles[i].VisibleRepresentation, mLayer);
                    // Sparkles start at a random point across the tiles strictly between start and
                    // end, offset by up to half a tile across the beam. They move along the beam
                    // at a speed from 0.05 to 0.3. Example, north from row 5 to row 2: Y is
                    // YOFFSET + 3*TILE_SIZE plus up to 2*TILE_SIZE + 1.
                    switch (direction)
                    {
                        case DirectionType.NORTH:
                            sparkles[i].Activate(Board.XOFFSET + start.mX * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2), Board.YOFFSET + (end.mY + 1) * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * ((start.mY - end.mY - 1) * Board.TILE_SIZE + 1), 0.0f, -0.05f - (float)(FlatRedBallServices.Random.NextDouble()) * 0.25f);
                            break;
                        case DirectionType.SOUTH:
                             sparkles[i].Activate(Board.XOFFSET + start.mX * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2), Board.YOFFSET + start.mY * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * ((end.mY - start.mY - 1) * Board.TILE_SIZE + 1), 0.0f, 0.05f + (float)(FlatRedBallServices.Random.NextDouble()) * 0.25f);
                             break;
                        case DirectionType.EAST:
                             sparkles[i].Activate(Board.XOFFSET + start.mX * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * ((end.mX - start.mX - 1) * Board.TILE_SIZE + 1), Board.YOFFSET + start.mY * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2), 0.05f + (float)(FlatRedBallServices.Random.NextDouble()) * 0.25f, 0.0f);
                             break;
                        case DirectionType.WEST:
                             sparkles[i].Activate(Board.XOFFSET + (end.mX + 1) * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * ((start.mX - end.mX - 1) * Board.TILE_SIZE + 1), Board.YOFFSET + start.mY * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2), -0.05f - (float)(FlatRedBallServices.Random.NextDouble()) * 0.25f, 0.0f);
                             break;
                    }
                }

            }
        }

        /// <summary>
        /// Removes this beam's sprites and sparkles, then destroys each child subtree, then for a
        /// full beam darkens its own tiles. Child slots are not cleared here; DestroyChildren does
        /// that for callers that keep this beam.
        /// </summary>
        public void Destroy(Board board)
        {
            SpriteManager.RemoveSprite(mBeamSprite);
            SpriteManager.RemoveSprite(mCornerSprite);
            for (int i = 0; i < numSparkles; i++)
            {
                sparkles[i].Destroy();
            }
            for (int i = 0; i < 3; i++)
            {
                if (children[i] != null)
                {
                    children[i].Destroy(board);
                }
            }
            if (mType == BeamType.FullBeam)
            {
                // The walk follows the beam so start..end inclusive is covered. For example, north
                // from row 5 to row 2 darkens rows 5, 4, 3 and 2, including the start tile shared
                // with the parent's end.
                switch (direction)
                {
                    case DirectionType.NORTH:
                        for (int y = start.mY; y >= end.mY; y--)
                        {
                            board.DarkenTile(start.mX, y, 0);
                        }
                        break;
                    case DirectionType.SOUTH:
                        for (int y = start.mY; y <= end.mY; y++)
                        {
                            board.DarkenTile(start.mX, y, 0);
                        }
                        break;
                    case DirectionType.EAST:
                        for (int x = start.mX; x <= end.mX; x++)
                        {
                            board.DarkenTile(x, start.mY, 0);
                        }
                        break;
                    case DirectionType.WEST:
                        for (int x = start.mX; x >= end.mX; x--)
                        {
                            board.DarkenTile(x, start.mY, 0);
                        }
                        break;
                }
            }
        }
         
        /// <summary>
        /// Call once per frame on the root. It animates this beam and then recurses into every
        /// child, so one call drives the whole tree.
        /// </summary>
        public void Update()
        {
            // Scaled elapsed time, wrapped back below 160 so it stays bounded.
            this.drawOffset += (TimeManager.LastSecondDifference / 100f);
            if (this.drawOffset >= 160f)
            {
                this.drawOffset -= 160f;
            }
            // Shifts both texture coordinates by 0.2 texels per call, so the visible span length
            // is unchanged. Under Wrap addressing the light appears to flow. North and west move
            // the coordinates one way, south and east the other. RepositionSprites resets
            // TopTextureCoordinate to 0, which restarts this scroll.
            if (direction == DirectionType.NORTH || direction == DirectionType.WEST)
            {
                mBeamSprite.TopTextureCoordinate += 0.2f / mBeamSprite.Texture.Height;
                mBeamSprite.BottomTextureCoordinate += 0.2f / mBeamSprite.Texture.Height;
            }
            else
            {
                mBeamSprite.TopTextureCoordinate -= 0.2f / mBeamSprite.Texture.Height;
                mBeamSprite.BottomTextureCoordinate -= 0.2f / mBeamSprite.Texture.Height;
            }
            if (mType == BeamType.FullBeam)
            {
                for (int i = 0; i < numSparkles; i++)
                {
                    // Activity advances the sparkle. Once it passes the far boundary below, it is
                    // moved back to the start side with a fresh random offset across the beam, so
                    // the count never changes here.
                    sparkles[i].Activity();
                    //if time of "death", reactivate
                    switch (direction)
                    {
                        // Heading north, a sparkle whose Y falls below the top edge of the end row
                        // restarts at the middle of the start row.
                        case DirectionType.NORTH:
                            if (sparkles[i].Y < Board.YOFFSET + end.mY * Board.TILE_SIZE)
                            {
                                sparkles[i].X = Board.XOFFSET + start.mX * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2);
                                sparkles[i].Y = Board.YOFFSET + ((start.mY + 1) * Board.TILE_SIZE) - Board.TILE_SIZE / 2;
                            }
                            break;
                        case DirectionType.SOUTH:
                            // Heading south, the limit is the middle of the end row, and the
                            // restart is the top edge of the start row.
                            if (sparkles[i].Y > Board.YOFFSET + ((end.mY + 1) * Board.TILE_SIZE) - Board.TILE_SIZE / 2)
                            {
                                sparkles[i].X = Board.XOFFSET + start.mX * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2);
                                sparkles[i].Y = Board.YOFFSET + start.mY * Board.TILE_SIZE;
                            }
                            break;
                        case DirectionType.EAST:
                            // Heading east, the limit is the middle of the end column, and the
                            // restart is the left edge of the start column.
                            if (sparkles[i].X > Board.XOFFSET + ((end.mX + 1) * Board.TILE_SIZE) - Board.TILE_SIZE/2)
                            {
                                sparkles[i].X = Board.XOFFSET + start.mX * Board.TILE_SIZE;
                                sparkles[i].Y = Board.YOFFSET + start.mY * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2);
                            }
                            break;
                        case DirectionType.WEST:
                            // Heading west, a sparkle left of the end column restarts at the
                            // middle of the start column.
                            if (sparkles[i].X < Board.XOFFSET + end.mX * Board.TILE_SIZE)
                            {
                                sparkles[i].X = Board.XOFFSET + (start.mX + 1) * Board.TILE_SIZE - Board.TILE_SIZE / 2;
                                sparkles[i].Y = Board.YOFFSET + start.mY * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2);
                            }
                            break;
                    }
                }
            }
            // Children update after this beam, so the tree is animated depth first.
            for (int i = 0; i < 3; i++)
            {
                if (children[i] != null)
                {
                    children[i].Update();
                }
            }
        }

        /// <summary>
        /// Tears down every child subtree, clears the slots and the turn, so the next Refresh sees
        /// empty slots and rebuilds them. For a full parent, each child's start..end tiles
        /// are darkened after the child's own Destroy.
        /// </summary>
        public void DestroyChildren(Board board)
        {
            for (int i = 0; i < 3; i++)
            {
                if (children[i] != null)
                {
                    children[i].Destroy(board);
                    // The parent's type decides whether to darken, while the child's own direction
                    // chooses the walk. The walk covers the child's start..end inclusive, as in
                    // Destroy.
                    if (mType == BeamType.FullBeam)
                    {
                        switch (children[i].direction)
                        {
                            case DirectionType.NORTH:
                                for (int y = children[i].start.mY; y >= children[i].end.mY; y--)
                                {
                                    board.DarkenTile(children[i].start.mX, y, 0);
                                }
                                break;
                            case DirectionType.SOUTH:
                                for (int y = children[i].start.mY; y <= children[i].end.mY; y++)
                                {
                                    board.DarkenTile(children[i].start.mX, y, 0);
                                }
                                break;
                            case DirectionType.EAST:
                                for (int x = children[i].start.mX; x <= children[i].end.mX; x++)
                                {
                                    board.DarkenTile(x, children[i].start.mY, 0);
                                }
                                break;
                            case DirectionType.WEST:
                                for (int x = children[i].start.mX; x >= children[i].end.mX; x--)
                                {
                                    board.DarkenTile(x, children[i].start.mY, 0);
                                }
                                break;
                        }
                    }
                    children[i] = null;
                }
            }
            // With the turn reset, the next RepositionSprites hides the corner until a mirror
            // child is rebuilt.
            nextDirection = DirectionType.NODIR;
        }

        /// <summary>
        /// Retraces the beam against the current board and returns the kills reported during this
        /// pass, children included. Unlike the constructor, the walk does not call
        /// BeginMonsterDeath on the tiles it passes; only the final tile is checked afterward.
        /// contentManagerName is only handed on to child refreshes.
        /// </summary>
        public int Refresh(Board board, int depth, string contentManagerName)
        {
            int killCount = 0;
            int x,y, counter;
            Sprite p;

            // x and y start on the start tile and finish on the new stopping tile. If the beam
            // starts on the edge it faces, they stay equal to start, and the rest of the method is
            // skipped.
            x = start.mX;
            y = start.mY;
            switch (direction)
            {
                case DirectionType.NORTH:
                    if (start.mY != 0)
                    {
                        y = start.mY - 1;
                        killCount += board.EnlightenTile(x, y, direction, depth);
                        while (((board.GetTileType(x, y) == TileType.NONE) || ((mType != BeamType.FullBeam) && (board.GetTileType(x, y) == TileType.MONSTER))) && (y > 0))
                        {
                            y--;
                            killCount += board.EnlightenTile(x, y, direction, depth);
                        }
                        // A changed end means the beam grew or shrank. Only shrinking darkens
                        // anything: old end row 2 and new end row 4 darkens rows 3 and 2. Growing
                        // to row 0 gives i = -1, which is below 2, so the loop does nothing.
                        // Either way the children are torn down, because they hung off the old
                        // end.
                        if (y != end.mY)
                        {
                            if (mType == BeamType.FullBeam)
                            {
                                for (int i = y - 1; i >= end.mY; i--)
                                {
                                    board.DarkenTile(x, i, 0);
                                }
                            }
                            end.mY = y;
                            DestroyChildren(board);
                        }
                    }
                    break;
                case DirectionType.SOUTH:
                    if (start.mY != 11)
                    {
                        y = start.mY + 1;
                        killCount += board.EnlightenTile(x, y, direction, depth);
                        while (((board.GetTileType(x, y) == TileType.NONE) || ((mType != BeamType.FullBeam) && (board.GetTileType(x, y) == TileType.MONSTER))) && (y < 11))
                        {
                            y++;
                            killCount += board.EnlightenTile(x, y, direction, depth);
                        }
                        if (y != end.mY)
                        {
                            if (mType == BeamType.FullBeam)
                            {
                                // Mirror of the north case. Tiles after the new end up to the old
                                // end are darkened only when the beam got shorter.
                                for (int i = y + 1; i <= end.mY; i++)
                                {
                                    board.DarkenTile(x, i, 0);
                                }
                            }
                            end.mY = y;
                            DestroyChildren(board);
                        }
                    }
                    break;
                case DirectionType.EAST:
                    if (start.mX != 11)
                    {
                        x = start.mX + 1;
                        killCount += board.EnlightenTile(x, y, direction, depth);
                        while (((board.GetTileType(x, y) == TileType.NONE) || ((mType != BeamType.FullBeam) && (board.GetTileType(x, y) == TileType.MONSTER))) && (x < 11))
                        {
                            x++;
                            killCount += board.EnlightenTile(x, y, direction, depth);
                        }
                        if (x != end.mX)
                        {
                            if (mType == BeamType.FullBeam)
                            {
                                for (int i = x + 1; i <= end.mX; i++)
                                {
                                    board.DarkenTile(i, y, 0);
                                }
                            }
                            end.mX = x;
                            DestroyChildren(board);
                        }
                    }
                    break;
                case DirectionType.WEST:
                    if (start.mX != 0)
                    {
                        x = start.mX - 1;
                        killCount += board.EnlightenTile(x, y, direction, depth);
                        while (((board.GetTileType(x, y) == TileType.NONE) || ((mType != BeamType.FullBeam) && (board.GetTileType(x, y) == TileType.MONSTER))) && (x > 0))
                        {
                            x--;
                            killCount += board.EnlightenTile(x, y, direction, depth);
                        }
                        if (x != end.mX)
                        {
                            if (mType == BeamType.FullBeam)
                            {
                                for (int i = x - 1; i >= end.mX; i--)
                                {
                                    board.DarkenTile(i, y, 0);
                                }
                            }
                            end.mX = x;
                            DestroyChildren(board);
                        }
                    }
                    break;
            }
           
            // Runs only when at least one step was taken, which also means end is now x, y.
            if ((x != start.mX) || (y != start.mY))
            {
                // A full beam ending on a monster starts its death, and no children are built or
                // refreshed in this branch.
                if ((mType == BeamType.FullBeam) && (board.GetTileType(x, y) == TileType.MONSTER))
                {
                    board.BeginMonsterDeath(x, y);
                }
                else
                {
                    // Children are built only when every slot is empty. A prism can leave slot 0
                    // empty, refused as an existing beam, while its side slots hold children.
                    if ((children[0] == null) && (children[1] == null) && (children[2] == null))
                    {
                        killCount += CreateChildren(board, depth);
                    }
                    else
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            if (children[i] != null)
                            {
                                // Each surviving child retraces from its own start tile, and its
                                // kills are added to this beam's total.
                                killCount += children[i].Refresh(board, depth, contentManagerName);
                            }
                        }
                    }
                }
                // Redraws the sprites because end, children or nextDirection may have changed
                // above.
                if (mType != BeamType.TestBeam)
                {
                    RepositionSprites();
                }
                if (mType == BeamType.FullBeam)
                {
                    // counter keeps the old count, so only the difference is created or destroyed.
                    // Example: growing from 3 to 5 tiles makes sparkles 3 and 4. Shrinking back to
                    // 3 destroys entries 3 and 4, which stay in the array but lie past
                    // numSparkles.
                    counter = numSparkles;
                    switch (direction)
                    {
                        case DirectionType.NORTH:
                        case DirectionType.SOUTH:
                            numSparkles = Math.Abs(end.mY - start.mY) + 1;
                            break;
                        case DirectionType.EAST:
                        case DirectionType.WEST:
                            numSparkles = Math.Abs(end.mX - start.mX) + 1;
                            break;
                    }
                    if (numSparkles > counter)
                    {
                        for (int i = counter; i < numSparkles; i++)
                        {
                            p = SpriteManager.AddParticleSprite((Texture2D) null);
                            p.SetAnimationChain(StaticStuff.CreateBackwardsAnimationChain(SparkleTexture, Sparkle.NumFrames, 20));
                            sparkles[i] = new Sparkle(p);
                            SpriteManager.AddToLayer(sparkles[i].VisibleRepresentation,mLayer);
                            // New sparkles use the constructor's placement but a faster speed,
                            // 0.25 to 0.5 instead of 0.05 to 0.3.
                            switch (direction)
                            {
                                case DirectionType.NORTH:
                                    sparkles[i].Activate(Board.XOFFSET + start.mX * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2), Board.YOFFSET + (end.mY + 1) * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * ((start.mY - end.mY - 1) * Board.TILE_SIZE + 1), 0.0f, -0.25f - (float)(FlatRedBallServices.Random.NextDouble()) * 0.25f);
                                    break;
                                case DirectionType.SOUTH:
                                     sparkles[i].Activate(Board.XOFFSET + start.mX * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2), Board.YOFFSET + start.mY * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * ((end.mY - start.mY - 1) * Board.TILE_SIZE + 1), 0.0f, 0.25f + (float)(FlatRedBallServices.Random.NextDouble()) * 0.25f);
                                     break;
                                case DirectionType.EAST:
                                     sparkles[i].Activate(Board.XOFFSET + start.mX * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * ((end.mX - start.mX - 1) * Board.TILE_SIZE + 1), Board.YOFFSET + start.mY * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2), 0.25f + (float)(FlatRedBallServices.Random.NextDouble()) * 0.25f, 0.0f);
                                     break;
                                case DirectionType.WEST:
                                    sparkles[i].Activate(Board.XOFFSET + (end.mX + 1) * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * ((start.mX - end.mX - 1) * Board.TILE_SIZE + 1), Board.YOFFSET + start.mY * Board.TILE_SIZE + (float)(FlatRedBallServices.Random.NextDouble()) * (Board.TILE_SIZE / 2), -0.25f - (float)(FlatRedBallServices.Random.NextDouble()) * 0.25f, 0.0f);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = numSparkles; i < counter; i++)
                        {
                            sparkles[i].Destroy();
                        }
                    }
                }
            }
            return killCount;
        }

        /// <summary>
        /// Recomputes visibility, rotation, position and size of both sprites from start, end,
        /// direction and nextDirection. The straight sprite covers the tiles after start. It stops
        /// one tile before end when a corner is drawn there, and otherwise includes end.
        /// </summary>
        private void RepositionSprites()
        {
            int y1 = this.start.mY;
            int x1 = this.start.mX;
            int y2 = this.end.mY;
            int x2 = this.end.mX;
            // Guide beams follow the user's setting. Every other type is made visible here before
            // the direction checks below may hide parts again.
            if ((mType == BeamType.GuideBeam) && (!StaticStuff.mUser.ShouldShowGuideBeam()))
            {
                mCornerSprite.Visible = false;
                mBeamSprite.Visible = false;
            }
            else
            {
                mCornerSprite.Visible = true;
                mBeamSprite.Visible = true;
            }
            switch (this.direction)
            {
                case DirectionType.NORTH:
                    // y1 moves one tile past start, so the start tile is not covered by this
                    // sprite.
                    y1--;

                    // With a turn, y2 pulls back one tile so the straight part ends before the
                    // corner tile. The rotations are quarter turns (0, π/2, π, 3π/2) that orient
                    // the corner for each turn.
                    switch (this.nextDirection)
                    {
                        case DirectionType.WEST:
                            mCornerSprite.RotationZ = (float) Math.PI;
                            y2++;
                            break;
                        case DirectionType.EAST:
                            mCornerSprite.RotationZ = 4.712389f;
                            y2++;
                            break;
                        default:
                            mCornerSprite.Visible = false;
                            break;
                    }
                    // Nothing is left between start and corner. For example, start row 5 with a
                    // mirror at row 4 gives y1 = 4 and y2 = 5, so only the corner shows.
                    if (y2 > y1)
                    {
                        mBeamSprite.Visible = false;
                    }
                    break;
                case DirectionType.SOUTH:
                    y1++;

                    switch (this.nextDirection)
                    {
                        case DirectionType.WEST:
                            mCornerSprite.RotationZ = 1.5707964f;
                            y2--;
                            break;
                        case DirectionType.EAST:
                            mCornerSprite.RotationZ = 0;
                            y2--;
                            break;
                        default:
                            mCornerSprite.Visible = false;
                            break;
                    }
                    if (y2 < y1)
                    {
                        mBeamSprite.Visible = false;
                    }
                    break;
                case DirectionType.EAST:
                    x1++;
                    switch (this.nextDirection)
                    {
                        case DirectionType.NORTH:
                            mCornerSprite.RotationZ = 1.5707964f;
                            x2--;
                            break;
                        case DirectionType.SOUTH:
                             mCornerSprite.RotationZ = (float) Math.PI;
                             x2--;
                             break;
                        default:
                            mCornerSprite.Visible = false;
                            break;
                    }
                    // Same check for an east beam. Start column 2 with a mirror at column 3 gives
                    // x1 = 3 and x2 = 2, which hides the straight part.
                    if (x2 < x1)
                    {
                        mBeamSprite.Visible = false;
                    }
                    break;
                case DirectionType.WEST:
                    x1--;
                    switch (this.nextDirection)
                    {
                        case DirectionType.NORTH:
                            mCornerSprite.RotationZ = 0;
                            x2++;
                            break;
                        case DirectionType.SOUTH:
                            mCornerSprite.RotationZ = 4.712389f;
                            x2++;
                            break;
                        default:
                            mCornerSprite.Visible = false;
                            break;
                    }
                    if (x2 > x1)
                    {
                        mBeamSprite.Visible = false;
                    }
                    break;
            }

            // The corner sprite is always placed on the end tile's board position plus one, even
            // when it is hidden.
            StaticStuff.PositionFromPopCapPosition(mCornerSprite, Board.XOFFSET + (this.end.mX * Board.TILE_SIZE) + 1 ,Board.YOFFSET + (this.end.mY * Board.TILE_SIZE) + 1);

            switch (this.direction)
            {
                case DirectionType.NORTH:
                case DirectionType.SOUTH:
                    // Scale is a half size, so span*TILE_SIZE/2 makes the sprite span tiles long.
                    // Example, north from row 5 to a mirror at row 2: y1 = 4, y2 = 3, span 2,
                    // ScaleY = TILE_SIZE, bottom coordinate 2/5 = 0.4.
                    mBeamSprite.ScaleY = (float)(Math.Abs(y2 - y1) + 1) * Board.TILE_SIZE / 2f;
                    mBeamSprite.X = Board.XOFFSET + ((float)x1 + 0.5f) * Board.TILE_SIZE + 1;
                    // The row midpoint is subtracted from 492, so a higher row index gives a lower
                    // Y.
                    mBeamSprite.Y = 492 - ((float) (y1 + y2) / 2 + 0.5f) * Board.TILE_SIZE - 1;
                    mBeamSprite.TopTextureCoordinate = 0.0f;
                    mBeamSprite.BottomTextureCoordinate = (Math.Abs(y2 - y1) + 1) / ((float)STRETCH_FACTOR);
                    break;
                case DirectionType.EAST:
                case DirectionType.WEST:
                    mBeamSprite.ScaleY = (float) (Math.Abs(x2 - x1) + 1) * Board.TILE_SIZE / 2f;
                    mBeamSprite.X = Board.XOFFSET + ((float) (x1 + x2) / 2 + 0.5f) * Board.TILE_SIZE + 1;
                    mBeamSprite.Y = 492 - ((float)y1 + 0.5f) * Board.TILE_SIZE - 1;
                    mBeamSprite.TopTextureCoordinate = 0.0f;
                    mBeamSprite.BottomTextureCoordinate = (Math.Abs(x2 - x1) + 1) / ((float)STRETCH_FACTOR);
                    // Length lies along the sprite's Y axis, so horizontal beams turn the sprite a
                    // quarter turn. Vertical beams leave RotationZ untouched here.
                    mBeamSprite.RotationZ = (float) (Math.PI / 2);
                    break;
            }
        }

        /// <summary>
        /// Builds children at the end tile only when the beam took at least one step. A mirror
        /// gives one turned child in slot 0 and sets nextDirection. A prism gives a
        /// straight-through child and two side children, and any other tile gives none. Returns the
        /// kills reported by every beam traced in the subtree.
        /// </summary>
        public int CreateChildren(Board board, int depth)
        {
            int killCount = 0;
        switch (this.direction)
        {
            case DirectionType.NORTH:
            if (this.end.mY != this.start.mY)
            {
                if (board.GetTileType(this.end.mX, this.end.mY) == TileType.MIRROR)
                {
                    // A mirror oriented NORTH or SOUTH turns north to west, west to north, south
                    // to east and east to south. Any other orientation turns north to east, east
                    // to north, south to west and west to south.
                    if ((board.GetTileOrientation(this.end.mX, this.end.mY) == DirectionType.NORTH) || (board.GetTileOrientation(this.end.mX, this.end.mY) == DirectionType.SOUTH))
                    {
                        this.nextDirection = DirectionType.WEST;
                        this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.WEST, board, depth, ref killCount);
                    }
                    else
                    {
                        this.nextDirection = DirectionType.EAST;
                        this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.EAST, board, depth, ref killCount);
                    }
                }
                else if (board.GetTileType(this.end.mX, this.end.mY) == TileType.PRISM)
                {
                    // Prism slots hold the straight direction plus both sides. Slot order depends
                    // on the incoming direction, so slot 0 is not always the straight beam;
                    // heading east, slot 0 goes north and slot 1 goes east.
                    this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.NORTH, board, depth, ref killCount);
                    this.children[1] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.EAST, board, depth, ref killCount);
                    this.children[2] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.WEST, board, depth, ref killCount);
                }
            }
            break;
        case DirectionType.SOUTH:
            if (this.end.mY != this.start.mY)
            {
                if (board.GetTileType(this.end.mX, this.end.mY) == TileType.MIRROR)
                {
                    if ((board.GetTileOrientation(this.end.mX, this.end.mY) == DirectionType.NORTH) || (board.GetTileOrientation(this.end.mX, this.end.mY) == DirectionType.SOUTH))
                    {
                        this.nextDirection = DirectionType.EAST;
                        this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.EAST, board, depth, ref killCount);
                    }
                    else
                    {
                        this.nextDirection = DirectionType.WEST;
                        this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.WEST, board, depth, ref killCount);
                    }
                }
                else if (board.GetTileType(this.end.mX, this.end.mY) == TileType.PRISM)
                {
                    this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.SOUTH, board, depth, ref killCount);
                    this.children[1] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.EAST, board, depth, ref killCount);
                    this.children[2] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.WEST, board, depth, ref killCount);
                }
            }
            break;
        case DirectionType.EAST:
            if (this.end.mX != this.start.mX)
            {
                if (board.GetTileType(this.end.mX, this.end.mY) == TileType.MIRROR)
                {
                    if ((board.GetTileOrientation(this.end.mX, this.end.mY) == DirectionType.NORTH) || (board.GetTileOrientation(this.end.mX, this.end.mY) == DirectionType.SOUTH))
                    {
                        this.nextDirection = DirectionType.SOUTH;
                        this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.SOUTH, board, depth, ref killCount);
                    }
                    else
                    {
                        this.nextDirection = DirectionType.NORTH;
                        this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.NORTH, board, depth, ref killCount);
                    }
                }
                else if (board.GetTileType(this.end.mX, this.end.mY) == TileType.PRISM)
                {
                    this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.NORTH, board, depth, ref killCount);
                    this.children[1] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.EAST, board, depth, ref killCount);
                    this.children[2] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.SOUTH, board, depth, ref killCount);
                }
            }
            break;
        case DirectionType.WEST:
            if (this.end.mX != this.start.mX)
            {
                if (board.GetTileType(this.end.mX, this.end.mY) == TileType.MIRROR)
                {
                    if ((board.GetTileOrientation(this.end.mX, this.end.mY) == DirectionType.NORTH) || (board.GetTileOrientation(this.end.mX, this.end.mY) == DirectionType.SOUTH))
                    {
                        this.nextDirection = DirectionType.NORTH;
                        this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.NORTH, board, depth, ref killCount);
                    }
                    else
                    {
                        this.nextDirection = DirectionType.SOUTH;
                        this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.SOUTH, board, depth, ref killCount);
                    }
                }
                else if (board.GetTileType(this.end.mX, this.end.mY) == TileType.PRISM)
                {
                    this.children[0] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.NORTH, board, depth, ref killCount);
                    this.children[1] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.WEST, board, depth, ref killCount);
                    this.children[2] = CreateChild(this.mType, this.end.mX, this.end.mY, this.direction, DirectionType.SOUTH, board, depth, ref killCount);
                }
            }
            break;
        }
        // All children of this beam are traced before any grandchildren exist. Each subtree is
        // then built in slot order through the same recursion.
        if (this.children[0] != null)
        {
            killCount += this.children[0].CreateChildren(board, depth);
        }
        if (this.children[1] != null)
        {
            killCount += this.children[1].CreateChildren(board, depth);
        }
        if (this.children[2] != null)
        {
            killCount += this.children[2].CreateChildren(board, depth);
        }
        if (mType != BeamType.TestBeam)
        {    
            // Repositions because nextDirection may have just been set, which shows and turns the
            // corner sprite.
            this.RepositionSprites();
        }
            return killCount;
           }

        /// <summary>
        /// Returns null when board.BeamExists reports a beam of this beam's type at x, y heading
        /// dir. Every caller passes this.end and this.mType, so the new beam always starts on the
        /// end tile. Tiles it traces add to killCount through the ref.
        /// </summary>
        private Beam CreateChild(BeamType type, int x, int y, DirectionType prev, DirectionType dir, Board board, int depth, ref int killCount)
        {
            if (board.BeamExists(this.mType, x, y, dir))
            {
                return null;
            }
            return new Beam(type, this.end.mX, this.end.mY, prev, dir, board, depth, ref killCount, mLayer);
        }

        /// <summary>
        /// Searches this beam and its whole subtree for a segment that starts at the given tile
        /// with the given direction. The |= operator does not stop early, so every child is still
        /// visited after a match, but the result is the same.
        /// </summary>
        public bool AlreadyExists(int startX, int startY, DirectionType dir)
        {
            if ((this.start.mX == startX) && (this.start.mY == startY) && (this.direction == dir))
            {
                return true;
            }
            else
            {
                bool exists = false;
                if (this.children[0] != null)
                {
                    exists |= this.children[0].AlreadyExists(startX, startY, dir);
                }
                if (this.children[1] != null)
                {
                    exists |= this.children[1].AlreadyExists(startX, startY, dir);
                }
                if (this.children[2] != null)
                {
                    exists |= this.children[2].AlreadyExists(startX, startY, dir);
                }
                return exists;
            }
        }
    }
}
