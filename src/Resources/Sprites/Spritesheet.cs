/*
 * Loads a named set of sprites from an XML description, keeps them in a dictionary keyed by sprite
 * name, and draws single animation frames with OpenGL ES 1.1 fixed-function state. The loader
 * walks the parsed nodes with a small state counter and builds sprites, animations and frames. It
 * registers the sheet's texture with TextureManager when the texture element closes, and splits
 * animations with a gen_button prefix into nine border pieces. The blit methods fetch the texture
 * by name, hand it to the chosen frame and wrap the frame's own draw in Apply and Undo, with
 * optional cacheStart/cacheEnd flags letting a run of draws share that setup. SaveSpritesheet
 * writes the same element layout back out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK.Graphics.ES11;
using Resources.Logs;
using Resources.Textures;
using SkiaSharp;
using Utility.Graphics;
using Utility.XML;

namespace Resources.Sprites
{
	/// <summary>
	/// Holds one texture key, its description and the sprites cut from that texture; the same
	/// texture string is used both to register the texture with TextureManager and to fetch it for
	/// every draw.
	/// </summary>
	[Serializable()]
	public class Spritesheet
	{
		private string name;
		/// <summary>
		/// Texture key for TextureManager; backslashes in the loaded value are replaced by the
		/// platform path separator before it is stored.
		/// </summary>
		private string texture;
		/// <summary>
		/// Filtering and transparent colour for the texture, created fresh when a texture element
		/// opens and passed to AddTexture when it closes.
		/// </summary>
		private TextureDescription description;
		/// <summary>
		/// Sprites keyed by sprite name, filled as each sprite element closes.
		/// </summary>
		private Dictionary<string, Sprite> spriteList;

		public Spritesheet()
		{
			spriteList = new Dictionary<string, Sprite>();
		}

		/// <summary>
		/// Parses the file, then does a second pass only when the filename contains "flag": every
		/// frame of every animation of every sprite computes its dominant colour from the sheet
		/// texture.
		/// </summary>
		public Spritesheet(string filename)
		{
			spriteList = new Dictionary<string, Sprite>();
			LoadSpriteSheet(filename);

			if(filename.IndexOf("flag") != -1)
			{
				// The pixel array is fetched once and reused for every frame; each frame is passed
				// both the bitmap and this array.
				SKColor[] textData = TextureManager.Instance.GetTexture(texture, true, 1f).Bitmap.Pixels;
				foreach(var spriteName in spriteList.Keys)
				{
					foreach(var animationName in spriteList[spriteName].Animations.Keys)
					{
						for(int frameIndex = 0; frameIndex < spriteList[spriteName].Animations[animationName].Frames.Count; frameIndex ++)
						{
							spriteList[spriteName].Animations[animationName].Frames[frameIndex].CalculateDominantColour(TextureManager.Instance.GetTexture(texture, true, 1f).Bitmap, textData);
						}
					}
				}
			}
		}

		public Spritesheet(Byte[] data)
		{
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Texture
		{
			get { return texture; }
			set { texture = value; }
		}

		public TextureDescription TextureDescription
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Writes the spritesheet, sprite, texture, animation and frame nesting that
		/// LoadSpriteSheet reads, with the texture element inside each sprite so the loader returns
		/// to animation parsing after it.
		/// </summary>
		public void SaveSpritesheet(string filename)
		{
			// open the file
			System.IO.StreamWriter stream = new System.IO.StreamWriter(filename);

			// write the file
			stream.WriteLine("<spritesheet name=\"" + Name + "\">");

			// write the spritelist
			foreach(Sprite sprite in Sprites.Values)
			{
				stream.WriteLine("\t<sprite name=\"" + sprite.Name + "\">");

				// write the texture
				stream.WriteLine("\t\t<texture name=\"" + Cricket.Main.Game.APPFOLDER + "textures\\set_flags.bmp\">");
				stream.WriteLine("\t\t\t<transparent>128,128,128</transparent>");
				stream.WriteLine("\t\t</texture>");

				// write the animation list
				foreach(SpriteAnimation animation in sprite.Animations.Values)
				{
					stream.WriteLine("\t\t<animation name=\"" + animation.Name + "\">");

					// write the frame list
					foreach(SpriteFrame frame in animation.Frames)
					{
						// pump out the frame
						stream.WriteLine("\t\t\t<frame>");
						// Frames are stored as position plus size; the loader rebuilds the far
						// edges by adding w to x and h to y.
						stream.WriteLine("\t\t\t\t<x>" + frame.X1.ToString() + "</x>");
						stream.WriteLine("\t\t\t\t<y>" + frame.Y1.ToString() + "</y>");
						stream.WriteLine("\t\t\t\t<w>" + frame.Width.ToString() + "</w>");
						stream.WriteLine("\t\t\t\t<h>" + frame.Height.ToString() + "</h>");
						stream.WriteLine("\t\t\t</frame>");
					}

					// close the animation
					stream.WriteLine("\t\t</animation>");
				}

				// close the sprite
				stream.WriteLine("\t</sprite>");
			}

			// close the spritesheet
			stream.WriteLine("</spritesheet>");
			stream.Close();
		}

		/// <summary>
		/// Drives a state counter over the parser's node stream: 0 before the root, 1 inside
		/// spritesheet, 2 inside a sprite, 3 inside an animation, 4 inside a frame and 5 inside a
		/// texture. The code treats node type 1 as an opening tag, 3 as a closing tag and 2 as a
		/// leaf with a value. Opening tags move the state forward, and closing frame, animation or
		/// sprite steps it back by one. Most structural errors log at level 2 and return, keeping
		/// any sprites already added.
		/// </summary>
		private void LoadSpriteSheet(string filename)
		{
			// locate the file
			if(!Cricket.Main.Game.DoesAssetExist(filename))
			{
				// A name that is not a known asset is taken as relative to the write folder: one
				// leading dot and then one leading slash are dropped, so "./sheets/a.xml" becomes
				// WriteFolder + "sheets/a.xml".
				if(filename.StartsWith("."))
				{
					filename = filename.Substring(1);
				}
				if(filename.StartsWith("/"))
				{
					filename = filename.Substring(1);
				}

				filename = Cricket.Main.Game.WriteFolder + filename;
			}

			XMLParser parser = new XMLParser();
			Int32 noNodes = parser.Parse(filename);

			// Only -2 and -1 get their own log messages.
			switch(noNodes)
			{
				case -2: { LogManager.Instance.AddMessage(2, "Error in spritesheet description. Non-terminated tag in: " + filename); break; }
				case -1: { LogManager.Instance.AddMessage(2, "Error in spritesheet description. Mismatched tag in: " + filename); break; }
				default: { break; }
			}

			// Any non-zero result, logged or not, stops the load here with no sprites added.
			if(noNodes != 0)
			{
				return;
			}

			XMLNode node = parser.NextNode;
			Sprite currentSprite = null;
			SpriteAnimation currentAnimation = null;
			SpriteFrame currentFrame = null;
			// In state 0, an opening tag other than spritesheet or texture matches no branch and
			// is skipped without a message.
			Int32 state = 0;
			while(node != null)
			{
				// Leaf values are read only in state 5 (transparent) and state 4 (frame fields);
				// in any other state they are ignored.
				if(node.Type == 2)
				{
					if(state == 5)
					{
						if(node.Tag.CompareTo("transparent") == 0)
						{
							try
							{
								// Expects "r,g,b" such as "128,128,128"; fewer than three parts or
								// a non-integer throws, is caught and logged, and the description
								// keeps its previous transparent colour. Alpha is always passed as
								// 0f.
								String[] temp = node.Value.Split(new char[1] {
                                    ','
                                });
                                TextureDescription.Transparent = new Colour(int.Parse(temp[0]), int.Parse(temp[1]), int.Parse(temp[2]), 0f);
							}
							catch(Exception)
							{
								LogManager.Instance.AddMessage(2, "Error in spritesheet description. Expected an RGB triple. Got: " + node.Value + " in: " + filename + " @  line " + node.Line);
							}
						}
						else
						{
							// Any other leaf inside a texture element ends the load.
							LogManager.Instance.AddMessage(2, "Error in spritesheet description. Transparent tag expected but not found in: " + filename + " @  line " + node.Line);
							return;
						}
					}
					else
					{
						if(state == 4)
						{
							if(Cricket.Main.GameObject.OptionsManager.Instance.OUT_DEBUG && Cricket.Main.GameInstance.VERBOSE)
							{
								Cricket.Main.GameInstance.NOPLn(node.Tag + " = " + node.Value);
							}

							// x and y must come before w and h, because w and h become far edges
							// by adding the current X1 or Y1: x=10 then w=32 gives X2=42, while w
							// before x adds whatever X1 held at that moment.
							if(node.Tag.CompareTo("x") == 0)
							{
								try
								{
									currentFrame.X1 = Int32.Parse(node.Value);
								}
								catch(Exception)
								{
									LogManager.Instance.AddMessage(2, "Error in spritesheet description. Expected a floating point value. Got: " + node.Value + " in: " + filename + " @  line " + node.Line);
								}
							}
							else
							{
								if(node.Tag.CompareTo("y") == 0)
								{
									try
									{
										currentFrame.Y1 = Int32.Parse(node.Value);
									}
									catch(Exception)
									{
										LogManager.Instance.AddMessage(2, "Error in spritesheet description. Expected a floating point value. Got: " + node.Value + " in: " + filename + " @  line " + node.Line);
									}
								}
								else
								{
									if(node.Tag.CompareTo("material") == 0)
									{
										String mat = node.Value;
										currentFrame.Material = mat;
									}
									else
									{
										if(node.Tag.CompareTo("w") == 0)
										{
											try
											{
												currentFrame.X2 = Int32.Parse(node.Value) + currentFrame.X1;
											}
											catch(Exception)
											{
												LogManager.Instance.AddMessage(2, "Error in spritesheet description. Expected a floating point value. Got: " + node.Value + " in: " + filename + " @  line " + node.Line);
											}
										}
										else
										{
											if(node.Tag.CompareTo("h") == 0)
											{
												try
												{
													currentFrame.Y2 = Int32.Parse(node.Value) + currentFrame.Y1;
												}
												catch(Exception)
												{
													LogManager.Instance.AddMessage(2, "Error in spritesheet description. Expected a floating point value. Got: " + node.Value + " in: " + filename + " @  line " + node.Line);
												}
											}
											else
											{
                                                // Any unknown leaf inside a frame aborts the whole
                                                // load, after echoing the tag when VERBOSE is set.
                                                if (Cricket.Main.GameInstance.VERBOSE)
                                                {
                                                    Cricket.Main.GameInstance.NOPLn("TAG: " + node.Tag);
                                                }
												LogManager.Instance.AddMessage(2, "Error in spritesheet description. x/y/w/h tag expected but not found in: " + filename + " @  line " + node.Line);
												return;
											}
										}
									}
								}
							}
						}
					}
				}
				else
				{
					if(node.Type == 1)
					{
						// A texture tag is accepted in any state and always moves to state 5; the
						// first attribute is taken as the path whatever its name.
						if(node.Tag.CompareTo("texture") == 0)
						{
							if(node.Attribute == null || node.Attribute.Count == 0)
							{
								LogManager.Instance.AddMessage(2, "Error in spritesheet description. Texture name expected but not found in: " + filename + " @  line " + node.Line);
								return;
							}
							Texture = (node.Attribute[0] as XMLAttribute).Value;
							Texture = Texture.Replace("\\", Cricket.Main.Game.PATH_SEPARATOR);

							// A new description replaces any earlier one, with linear filtering
							// for both minification and magnification.
							TextureDescription = new TextureDescription();

							TextureDescription.MinFilter = All.Linear;
							TextureDescription.MagFilter = All.Linear;

							state = 5;
						}
						else
						{
							// The root sets state 1 and takes the sheet name from its first
							// attribute.
							if(node.Tag.CompareTo("spritesheet") == 0)
							{
								if(node.Attribute == null || node.Attribute.Count == 0)
								{
									LogManager.Instance.AddMessage(2, "Error in spritesheet description. Spritesheet name expected but not found in: " + filename + " @  line " + node.Line);
									return;
								}
								Name = (node.Attribute[0] as XMLAttribute).Value;
								state = 1;
							}
							else
							{
								// In state 1 only sprite may open, in state 2 only animation, in
								// state 3 only frame; any other opening tag there ends the load,
								// while in states 4 and 5 other opening tags are skipped.
								if(state == 1)
								{
									if(node.Tag.CompareTo("sprite") == 0)
									{
										if(node.Attribute == null || node.Attribute.Count == 0)
										{
											LogManager.Instance.AddMessage(2, "Error in spritesheet description. Sprite name expected but not found in: " + filename + " @  line " + node.Line);
											return;
										}
										// The sprite is stored in the sheet only when its closing
										// tag is reached.
										currentSprite = new Sprite((node.Attribute[0] as XMLAttribute).Value);
										state = 2;
									}
									else
									{
										LogManager.Instance.AddMessage(2, "Error in spritesheet description. Sprite tag expected but not found in: " + filename + " @  line " + node.Line);
										return;
									}
								}
								else
								{
									if(state == 2)
									{
										if(node.Tag.CompareTo("animation") == 0)
										{
											if(node.Attribute == null || node.Attribute.Count == 0)
											{
												LogManager.Instance.AddMessage(2, "Error in spritesheet description. Animation name expected but not found in: " + filename + " @  line " + node.Line);
												return;
											}
											currentAnimation = new SpriteAnimation((node.Attribute[0] as XMLAttribute).Value);
											state = 3;
										}
										else
										{
											LogManager.Instance.AddMessage(2, "Error in spritesheet description. Texture/animation tag expected but not found in: " + filename + " @  line " + node.Line);
											return;
										}
									}
									else
									{
										if(state == 3)
										{
											if(node.Tag.CompareTo("frame") == 0)
											{
												currentFrame = new SpriteFrame();
												// The frame takes its texture by the key set by an
												// earlier texture element, so the texture element
												// has to come before the frames.
												currentFrame.texture = TextureManager.Instance.GetTexture(texture, true, 1f);

												state = 4;
											}
											else
											{
												LogManager.Instance.AddMessage(2, "Error in spritesheet description. Frame tag expected but not found in: " + filename + " @  line " + node.Line);
												return;
											}
										}
									}
								}
							}
						}
					}
					else
					{
						if(node.Type == 3)
						{
							if(node.Tag.CompareTo("frame") == 0)
							{
								// Closing a frame steps the state from 4 back to 3.
								state--;

								// Animations whose name starts with gen_button are not kept as
								// written: their frame rectangle is cut into nine pieces that
								// become nine one-frame animations on the current sprite. A suffix
								// like "(8,4)" sets corner width 8 and height 4; without one, both
								// are 6.
								if(currentAnimation.Name.StartsWith("gen_button"))
								{
									Int32 cornerWidth = 6;
									Int32 cornerHeight = 6;

									if(currentAnimation.Name.IndexOf("(") != -1)
									{
										// extract the required information
										String cutName = currentAnimation.Name.Substring(currentAnimation.Name.IndexOf("("));
										// For "gen_button_ok(8,4)", cutName is "(8,4)", the name
										// becomes "gen_button_ok", and the truncation below leaves
										// "8,4".
										currentAnimation.Name = currentAnimation.Name.Substring(0, currentAnimation.Name.Length - cutName.Length);

										// truncate
										cutName = cutName.Substring(1, cutName.Length - 2);

										// obtain
										cornerWidth = Int32.Parse(cutName.Split(new char[1] {
                                            ','
                                        })[0]);
                                        cornerHeight = Int32.Parse(cutName.Split(new char[1] {
                                            ','
                                        })[1]);
									}

									// decompose the current frame into
									// 0 1 2
									// 3 4 5
									// 6 7 8

									Int32 width = (Int32) currentFrame.Width;
									Int32 height = (Int32) currentFrame.Height;
									Int32 x1 = (Int32) currentFrame.X1;
									Int32 y1 = (Int32) currentFrame.Y1;
									// Far edges are rebuilt from the frame size: with X1 100, Y1
									// 50, width 40, height 20 and 6-pixel corners, the top-left
									// piece runs 100,50 to 106,56, the top-right 134,50 to 140,56
									// and the middle 106,56 to 134,64.
									Int32 x2 = (Int32) currentFrame.X1 + width;
									Int32 y2 = (Int32) currentFrame.Y1 + height;
									// Remove(0, 11) drops the ten characters of gen_button plus
									// the next one, so "gen_button_ok" yields "ok" and the pieces
									// are named ok_topleft, ok_top and so on.
									String name = currentAnimation.Name.Remove(0, 11);

									// top left
									currentAnimation = new SpriteAnimation(name + "_topleft");
									// These frames get no texture here; every blit method assigns
									// the texture to a frame before drawing it.
									currentFrame = new SpriteFrame(0, x1, y1, x1 + cornerWidth, y1 + cornerHeight);
									currentAnimation.AddFrame(currentFrame);
									currentSprite.AddAnimation(currentAnimation);

									// top right
									currentAnimation = new SpriteAnimation(name + "_topright");
									currentFrame = new SpriteFrame(0, x2 - cornerWidth, y1, x2, y1 + cornerHeight);
									currentAnimation.AddFrame(currentFrame);
									currentSprite.AddAnimation(currentAnimation);

									// bottom left
									currentAnimation = new SpriteAnimation(name + "_bottomleft");
									currentFrame = new SpriteFrame(0, x1, y2 - cornerHeight, x1 + cornerWidth, y2);
									currentAnimation.AddFrame(currentFrame);
									currentSprite.AddAnimation(currentAnimation);

									// bottom right
									currentAnimation = new SpriteAnimation(name + "_bottomright");
									currentFrame = new SpriteFrame(0, x2 - cornerWidth, y2 - cornerHeight, x2, y2);
									currentAnimation.AddFrame(currentFrame);
									currentSprite.AddAnimation(currentAnimation);

									// now for the rectangular frames
									// middle top
									currentAnimation = new SpriteAnimation(name + "_top");
									currentFrame = new SpriteFrame(0, x1 + cornerWidth, y1, x2 - cornerWidth, y1 + cornerHeight);
									currentAnimation.AddFrame(currentFrame);
									currentSprite.AddAnimation(currentAnimation);

									// middle bottom
									currentAnimation = new SpriteAnimation(name + "_bottom");
									currentFrame = new SpriteFrame(0, x1 + cornerWidth, y2 - cornerHeight, x2 - cornerWidth, y2);
									currentAnimation.AddFrame(currentFrame);
									currentSprite.AddAnimation(currentAnimation);

									// left middle
									currentAnimation = new SpriteAnimation(name + "_left");
									currentFrame = new SpriteFrame(0, x1, y1 + cornerHeight, x1 + cornerWidth, y2 - cornerHeight);
									currentAnimation.AddFrame(currentFrame);
									currentSprite.AddAnimation(currentAnimation);

									// right middle
									currentAnimation = new SpriteAnimation(name + "_right");
									currentFrame = new SpriteFrame(0, x2 - cornerWidth, y1 + cornerHeight, x2, y2 - cornerHeight);
									currentAnimation.AddFrame(currentFrame);
									currentSprite.AddAnimation(currentAnimation);

									// centre
									currentAnimation = new SpriteAnimation(name + "_middle");
									currentFrame = new SpriteFrame(0, x1 + cornerWidth, y1 + cornerHeight, x2 - cornerWidth, y2 - cornerHeight);
									currentAnimation.AddFrame(currentFrame);
									// After this, currentAnimation is the _middle animation, so
									// the closing animation tag adds that object again rather than
									// the original gen_button animation, which is never stored.
									currentSprite.AddAnimation(currentAnimation);
								}
								else
								{
									// add the animation frame
									currentAnimation.AddFrame(currentFrame);
								}
							}
							else
							{
								if(node.Tag.CompareTo("animation") == 0)
								{
									// Steps the state from 3 back to 2.
									state--;

									// add the animation
									try
									{
										// Any exception from AddAnimation is caught and discarded,
										// so parsing carries on with the next node.
										if(currentAnimation != null)
										{
											currentSprite.AddAnimation(currentAnimation);
										}
									}
									catch(Exception)
									{
									}
								}
								else
								{
									if(node.Tag.CompareTo("sprite") == 0)
									{
										// Steps the state from 2 back to 1; AddSprite replaces an
										// existing sprite of the same name.
										state--;

										// add the sprite
										if(currentSprite != null)
										{
											AddSprite(currentSprite);
										}
									}
									else
									{
										// Closing texture registers it with TextureManager using
										// the description built since the opening tag, and returns
										// to state 2, where animations are expected.
										if(node.Tag.CompareTo("texture") == 0)
										{
											// go into animation parsing mode
											state = 2;

											// add the texture
											TextureManager.Instance.AddTexture(texture, description, 1f);
										}
									}
								}
							}
						}
					}
				}

				// move on
				node = parser.NextNode;
			}
		}

		/// <summary>
		/// Returns the live dictionary, so changes made through it affect the sheet directly.
		/// </summary>
		public Dictionary<string, Sprite> Sprites
		{
			get { return spriteList; }
		}

		public void AddSprite(Sprite sprite)
		{
			if(!spriteList.ContainsKey(sprite.Name))
			{
				spriteList.Add(sprite.Name, sprite);
			}
			else
			{
				spriteList[sprite.Name] = sprite;
			}
		}

		public void RemoveSprite(Sprite sprite)
		{
			// Removal is by name, so a different Sprite object with the same name is removed too;
			// an absent name does nothing.
			if(spriteList.ContainsKey(sprite.Name))
			{
				spriteList.Remove(sprite.Name);
			}
		}

		public void ClearSprites()
		{
			spriteList.Clear();
		}

		/// <summary>
		/// Binds the sheet texture, fetched by name, and turns on standard source-alpha blending;
		/// Undo reverses both enables.
		/// </summary>
		public void Apply()
		{
			GL.Enable(All.Texture2D);
			GL.BindTexture(All.Texture2D, TextureManager.Instance.GetTexture(texture, true, 1f).ID);

			GL.Enable(All.Blend);
			GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
		}

		public void Undo()
		{
			GL.Disable(All.Blend);
			GL.Disable(All.Texture2D);
		}

		/// <summary>
		/// The cacheStart/cacheEnd pair lets several calls share one Apply and Undo: Apply runs
		/// when a batch starts, or at its end if SpriteFrame.cvertices is above 0, and Undo runs
		/// only at the end. For calls flagged (true,false), (false,false), (false,true), the first
		/// sets up state, the middle changes none, and the last may apply again and then tears
		/// down.
		/// </summary>
		public void BlitSprite2D(String name, String animation, Int32 frame, float x, float y, bool cacheStart = true, bool cacheEnd = true)
		{
			// don't draw cursor sprites if we are not using touchscreen
			if(animation == "cursor" && Utility.Input.SDL.UseTouchscreen)
			{
				// Returns before any GL state change, so a skipped cursor leaves an open batch as
				// it was.
				return;
			}

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			if(cacheStart || (cacheEnd && SpriteFrame.cvertices > 0))
			{
				Apply();
			}

			// The indexers throw if the name, animation or frame index is absent; the frame is
			// handed the texture on every call, which also covers frames built without one during
			// loading.
			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSprite2D(x, y, tex.Width, tex.Height, cacheStart, cacheEnd);

			if(cacheEnd)
			{
				Undo();
			}
		}

		/// <summary>
		/// Always a complete draw: Apply, one clipped draw with both cache flags true, then Undo;
		/// the eight coordinates go straight to the frame's clip routine.
		/// </summary>
		public void BlitSprite2DClip(String name, String animation, Int32 frame, float fsx, float fsy, float fex, float fey, float x1, float y1, float x2, float y2)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);


			Apply();
			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSprite2DClip(fsx, fsy, fex, fey, x1, y1, x2, y2, tex.Width, tex.Height, true, true);
			Undo();
		}

		/// <summary>
		/// Draws in plain white with alpha testing on; with Gequal against 0 every fragment passes,
		/// since alpha is never below 0. Alpha testing is turned off after Undo and the colour is
		/// reset to white.
		/// </summary>
		public void BlitSprite2DAlpha3(String name, String animation, Int32 frame, float x, float y)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			Apply();
			GL.Color4(1.0f, 1.0f, 1.0f, 1.0f);
			GL.Enable(All.AlphaTest);
			GL.AlphaFunc(All.Gequal, 0.0f);
			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSprite2D(x, y, tex.Width, tex.Height, true, true);
			Undo();
			GL.Disable(All.AlphaTest);
			OpenGL.SetColour(Color.White, false);
		}

		/// <summary>
		/// Same state handling as BlitSprite2DAlpha3, but the frame is stretched to w by h through
		/// BlitSpriteScale2D.
		/// </summary>
		public void BlitSprite2DAlpha4(String name, String animation, Int32 frame, float x, float y, float w, float h)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			Apply();
			GL.Color4(1.0f, 1.0f, 1.0f, 1.0f);
			GL.Enable(All.AlphaTest);
			GL.AlphaFunc(All.Gequal, 0.0f);
			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSpriteScale2D(x, y, w, h, tex.Width, tex.Height, true, true);
			Undo();
			GL.Disable(All.AlphaTest);
			OpenGL.SetColour(Color.White, false);
		}

		/// <summary>
		/// Tints with alpha a under the blending Apply already turned on, draws unscaled, then
		/// disables blending after Undo and restores white.
		/// </summary>
		public void BlitSprite2DRotateAlpha(String name, String animation, Int32 frame, float x, float y, float angle, float a)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			Apply();
			GL.Color4(1.0f, 1.0f, 1.0f, a);
			GL.Enable(All.Blend);
			GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSprite2D(x, y, tex.Width, tex.Height, true, true);
			Undo();
			GL.Disable(All.Blend);
			OpenGL.SetColour(Color.White, false);
		}

		/// <summary>
		/// The colour's alpha fades the whole sprite: with a = 0.5 and an opaque texel, the result
		/// is half sprite and half destination.
		/// </summary>
		public void BlitSprite2DAlpha(String name, String animation, Int32 frame, float x, float y, float a)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			Apply();
			GL.Color4(1.0f, 1.0f, 1.0f, a);
			GL.Enable(All.Blend);
			GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSprite2D(x, y, tex.Width, tex.Height, true, true);
			Undo();
			GL.Disable(All.Blend);
			OpenGL.SetColour(Color.White, false);
		}

		/// <summary>
		/// The blend factors are set as SrcAlpha then OneMinusSrcAlpha, the same order as the
		/// other alpha draws. With a=1 and opaque pixels, the sprite colour replaces the
		/// destination colour.
		/// </summary>
		public void BlitSprite3DAlpha(String name, String animation, Int32 frame, float x, float y, float a)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			// Same setup as BlitSprite2DAlpha, but the frame's BlitSprite3D does the drawing.
			Apply();
			GL.Color4(1.0f, 1.0f, 1.0f, a);
			GL.Enable(All.Blend);
			GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSprite3D(x, y, tex.Width, tex.Height, true, true);
			Undo();
			GL.Disable(All.Blend);
			OpenGL.SetColour(Color.White, false);
		}

		/// <summary>
		/// Batch-aware form of BlitSprite2DAlpha: blending and the tint a are set on every call,
		/// not only when a batch starts, while Undo runs only when cacheEnd is set. Blending is
		/// disabled and the colour reset after each call, so the next call in a batch turns them on
		/// again.
		/// </summary>
		public void BlitSprite2DAlpha2(String name, String animation, Int32 frame, float x, float y, float a, bool cacheStart = true, bool cacheEnd = true)
		{
			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			if(cacheStart || (cacheEnd && SpriteFrame.cvertices > 0))
			{
				Apply();
			}
            GL.Enable(All.Blend);
			GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);

			GL.Color4(1.0f, 1.0f, 1.0f, a);
            
            spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSprite2D(x, y, tex.Width, tex.Height, cacheStart, cacheEnd);

			if(cacheEnd)
			{
                Undo();
			}
            // Disable blending
            GL.Disable(All.Blend);
			OpenGL.SetColour(Color.White, false);

		}

		/// <summary>
		/// Both cache flags default to false, so a default call does no Apply or Undo and draws
		/// with whatever texture the caller bound; it still enables blending, sets the tint, then
		/// disables blending and resets the colour.
		/// </summary>
		public void BlitSprite2DAlphaScale(String name, String animation, Int32 frame, float x, float y, float a, float w, float h, bool cacheStart = false, bool cacheEnd = false)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			if(cacheStart || (cacheEnd && SpriteFrame.cvertices > 0))
			{
				Apply();
			}

            GL.Enable(All.Blend);
            GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);
            GL.Color4(1.0f, 1.0f, 1.0f, a);

			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSpriteScale2D(x, y, w, h, tex.Width, tex.Height, cacheStart, cacheEnd);

			if(cacheEnd)
			{
                Undo();
            }
            // Disable blending
            GL.Disable(All.Blend);
            OpenGL.SetColour(Color.White, false);

		}

		/// <summary>
		/// Same steps as BlitSprite2DAlphaScale, but both cache flags default to true, so a default
		/// call is a complete draw.
		/// </summary>
		public void BlitSprite2DAlphaScale2(String name, String animation, Int32 frame, float x, float y, float a, float w, float h, bool cacheStart = true, bool cacheEnd = true)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			if(cacheStart || (cacheEnd && SpriteFrame.cvertices > 0))
			{
				Apply();
			}

            GL.Enable(All.Blend);
            GL.BlendFunc(All.SrcAlpha, All.OneMinusSrcAlpha);

            GL.Color4(1.0f, 1.0f, 1.0f, a);
			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSpriteScale2D(x, y, w, h, tex.Width, tex.Height, cacheStart, cacheEnd);

			if(cacheEnd)
			{
                Undo();
            }
            // Disable blending
            GL.Disable(All.Blend);
            OpenGL.SetColour(Color.White, false);
		}

		/// <summary>
		/// Changes no binding or blend state: it only sets the tint a, draws scaled with both cache
		/// flags true and resets the colour, so texture and blending come from whatever the caller
		/// left enabled.
		/// </summary>
		public void _BlitSprite2DAlphaScale(String name, String animation, Int32 frame, float x, float y, float a, float w, float h)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			GL.Color4(1.0f, 1.0f, 1.0f, a);
			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSpriteScale2D(x, y, w, h, tex.Width, tex.Height, true, true);

			OpenGL.SetColour(Color.White, false);
		}

		/// <summary>
		/// Scaled draw with the same cache-flag rules as BlitSprite2D and no tint, and no blend
		/// changes beyond those in Apply.
		/// </summary>
		public void BlitSpriteScale2D(String name, String animation, Int32 frame, float x, float y, float w, float h, bool cacheStart = true, bool cacheEnd = true)
		{

			// obtain the texture
			Texture tex = TextureManager.Instance.GetTexture(texture, true, 1f);

			if(cacheStart || (cacheEnd && SpriteFrame.cvertices > 0))
			{
				Apply();
			}

			spriteList[name].Animations[animation].Frames[frame].texture = tex;
			spriteList[name].Animations[animation].Frames[frame].BlitSpriteScale2D(x, y, w, h, tex.Width, tex.Height, cacheStart, cacheEnd);

			if(cacheEnd)
			{
				Undo();
			}
		}

	}
}
