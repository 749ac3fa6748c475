<spritesheet name="pitch">
<sprite name="pitch">
<texture name="textures\set_pitch.png"><transparent>255,0,255</transparent></texture>
<animation name="base"><frame><x>0</x><y>0</y><w>75</w><h>195</h></frame></animation>
</sprite>
</spritesheet>
