<spritesheet name="adboards">
<sprite name="adboards">
<texture name="textures\set_misc.png"><transparent>255,0,255</transparent></texture>
<animation name="base"><frame><x>0</x><y>0</y><w>32</w><h>32</h></frame></animation>
</sprite>
</spritesheet>
