<spritesheet name="logo">
<sprite name="logo">
<texture name="textures\set_logo.png"><transparent>255,0,255</transparent></texture>
<animation name="base"><frame><x>0</x><y>0</y><w>256</w><h>128</h></frame></animation>
</sprite>
</spritesheet>
